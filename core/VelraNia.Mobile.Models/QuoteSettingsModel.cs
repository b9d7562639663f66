/*
 * Holds one company's quote and invoice settings: the QuoteDisplayIdAuto and InvoiceDisplayIdAuto
 * numbers, an optional logo, contact and address fields, footers, and an email subject and message
 * for each document kind. DateUpdated and DateDeleted are nullable, so a record that was never
 * updated or deleted keeps them null.
 */
using System;

namespace VelraNia.Mobile.Models
{
	public class QuoteSettingsModel
	{
		public int CompanyId { get; set; }

		public int QuoteDisplayIdAuto { get; set; }

		public int InvoiceDisplayIdAuto { get; set; }

		public Guid? LogoId { get; set; }

		public string CompanyDisplayName { get; set; }

		public string Email { get; set; }

		public string Phone { get; set; }

		public string QuoteFooter { get; set; }

		public string InvoiceFooter { get; set; }

		public string Street { get; set; }

		public string City { get; set; }

		public string StateProvidence { get; set; }

		public string Country { get; set; }

		public string PostalCode { get; set; }

		public string QuoteEmailMessage { get; set; }

		public string QuoteEmailSubject { get; set; }
		
		public string InvoiceEmailMessage { get; set; }

		public string InvoiceEmailSubject { get; set; }

		public DateTime DateCreated { get; set; }

		public DateTime? DateUpdated { get; set; }

		public DateTime? DateDeleted { get; set; }
	}
}
