/*
 * Stored quote status entry with an auto-numbered key. The status itself is kept in a byte column.
 */
using SQLite.Net.Attributes;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.Domain
{
    public class QuoteStatusHistory
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        public int QuoteId { get; set; }

        [Ignore]
        public QuoteStatusType Status
        {
            // The setter's byte cast keeps only the low byte, so status values must fit 0 to 255.
            // The getter does not check the range.
            get { return (QuoteStatusType)StatusCode; }
            set { StatusCode = (byte)value; }
        }

        public byte StatusCode { get; set; }

        public System.DateTime DateCreated { get; set; }
    }
}
