namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// Address of one job, linked to it by JobId. All parts are free-text strings.
	/// </summary>
	public class JobAddressModel
	{
		public int JobAddressId { get; set; }

		public int JobId { get; set; }

		public string Street { get; set; }

		public string City { get; set; }

		public string StateProv { get; set; }

		public string PostalCode { get; set; }

		public string Country { get; set; }
	}
}
