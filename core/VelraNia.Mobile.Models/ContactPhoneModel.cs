using System;

namespace VelraNia.Mobile.Models
{
	public class ContactPhoneModel
	{
		public int ContactPhoneId { get; set; }

		public string Number { get; set; }

		/// <summary>
		/// Office and Business read back as Work, since they share its value.
		/// </summary>
		public ContactPhoneType Type { get; set; }

		public DateTime DateCreated { get; set; }

		public DateTime? DateUpdated { get; set; }

		public DateTime? DateDeleted { get; set; }
	}
}
