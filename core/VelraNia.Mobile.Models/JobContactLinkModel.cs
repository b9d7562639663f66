namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// Pairs a job with a contact. IsLinked tells whether the two are linked.
	/// </summary>
	public class JobContactLinkModel
	{
		public int JobId { get; set; }

		public int ContactId { get; set; }

		public bool IsLinked { get; set; }
	}
}
