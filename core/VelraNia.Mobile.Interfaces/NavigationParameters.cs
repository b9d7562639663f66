/*
 * Address parts used as a navigation target, with ToString joining them into one line.
 */
namespace VelraNia.Mobile.Interfaces
{
    public class NavigationParameters
    {
        public string Street { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string PostalCode { get; set; }

        public string Country { get; set; }

        /// <summary>
        /// Parts are joined by single spaces in a fixed order; a null part becomes empty text and
        /// leaves two spaces in a row.
        /// </summary>
        public override string ToString()
        {
            return Street + " " + City + " " + State + " " + PostalCode + " " + Country;
        }
    }
}
