using System;
using System.Collections.Generic;

namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// Customer with both a CustomerId and a RemoteId. The individual contact ids are nullable and
	/// may be unset.
	/// </summary>
	public class CustomerModel
	{
		public int CustomerId { get; set; }

		public int RemoteId { get; set; }

		public CustomerType Type { get; set; }

		public int? IndividualContactId { get; set; }

		public int? RemoteIndividualContactId { get; set; }

		public string BusinessName { get; set; }

		public string Street { get; set; }

		public string City { get; set; }

		public string StateProvidence { get; set; }

		public string Country { get; set; }

		public string PostalCode { get; set; }

		public string Phone { get; set; }

		public string WebSite { get; set; }

		public string Notes { get; set; }

		public bool IsActive { get; set; }

		public DateTime DateCreated { get; set; }

		public DateTime? DateUpdated { get; set; }

		public DateTime? DateDeleted { get; set; }

		public IEnumerable<ContactModel> Contacts { get; set; }
	}
}
