/*
 * Stored tax rate with a local auto-numbered Id and a separate nullable TaxRateId. It also holds a
 * decimal rate, an order, created, updated and deleted dates, and an IsSynced flag.
 */
using SQLite.Net.Attributes;
using System;

namespace VelraNia.Mobile.Domain
{
    public class TaxRate
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        public int? TaxRateId { get; set; }

        public string Description { get; set; }

        public decimal Rate { get; set; }

        public int Order { get; set; }

        public DateTime DateCreated { get; set; }

        public DateTime? DateUpdated { get; set; }

        public DateTime? DateDeleted { get; set; }

        public bool IsSynced { get; set; }
    }
}
