/*
 * Stored question row that keeps its response type in a byte column and exposes it as the
 * ResponseType enum. Choices is not a stored column and starts empty.
 */
using System.Collections.Generic;
using SQLite.Net.Attributes;

namespace VelraNia.Mobile.Domain.Attestation
{
    public class Question : IDataAccessCompare<Question>
    {
        [PrimaryKey]
        public int Id { get; set; }

        public string DisplayText { get; set; }

        public byte ResponseTypeCode { get; set; }

        [Ignore]
        public ResponseType ResponseType
        {
            // The cast does not check the range, so a stored code outside the enum gives an
            // unnamed ResponseType value.
            get { return (ResponseType)ResponseTypeCode; }
            set { ResponseTypeCode = (byte)value; }
        }

        [Ignore]
        public List<Choice> Choices { get; set; } = new List<Choice>();

        /// <summary>
        /// Compares only the text and the response code. Choices are not checked, so a change to
        /// the choices alone reports no difference.
        /// </summary>
        public bool AreDifferent(Question data)
        {
            if (this.DisplayText != data.DisplayText ||
                this.ResponseTypeCode != data.ResponseTypeCode)
                return true;

            return false;
        }
    }
}
