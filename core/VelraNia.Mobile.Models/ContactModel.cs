using System;
using System.Collections.Generic;

namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// Holds both a ContactId and a RemoteId.
	/// </summary>
	public class ContactModel
	{
		public int ContactId { get; set; }

		/// <summary>
		/// Kept separate from ContactId.
		/// </summary>
		public int RemoteId { get; set; }

		public int CustomerId { get; set; }

		public string FirstName { get; set; }

		public string LastName { get; set; }

		public string Role { get; set; }

		public string Email { get; set; }

		public string Notes { get; set; }

		public bool IsPrimary { get; set; }

		public DateTime DateCreated { get; set; }

		public DateTime? DateUpdated { get; set; }

		public DateTime? DateDeleted { get; set; }

		/// <summary>
		/// Phones is IEnumerable, while JobIds is a List.
		/// </summary>
		public IEnumerable<ContactPhoneModel> Phones { get; set; }

		public List<int> JobIds { get; set; }
	}
}
