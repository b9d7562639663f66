/*
 * Stored attestation answer row with an auto-numbered key. It links a local clock event, a
 * question and an optional choice, and keeps free text in Value.
 */
using System;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Models.Attestation;
using SQLite.Net.Attributes;

namespace VelraNia.Mobile.Domain.Attestation
{
    public class Response : IDataAccessCompare<Response>
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        public int LocalClockEventId { get; set; }

        public int QuestionId { get; set; }

        public int? ChoiceId { get; set; }

        public string Value { get; set; }

        public DateTime DateCreated { get; set; }

        /// <summary>
        /// Compares every field except Id. DateCreated goes through WithoutMilliSeconds on both
        /// sides before the comparison, while the other fields are compared exactly.
        /// </summary>
        public bool AreDifferent(Response data)
        {
            if (this.LocalClockEventId != data.LocalClockEventId ||
                this.QuestionId != data.QuestionId ||
                this.ChoiceId != data.ChoiceId ||
                Value != data.Value ||
                DateCreated.WithoutMilliSeconds() != data.DateCreated.WithoutMilliSeconds())
                return true;

            return false;
        }

        /// <summary>
        /// Copies QuestionId, ChoiceId and Value, with Value going to Text. Id, LocalClockEventId
        /// and DateCreated are not carried into the model.
        /// </summary>
        public ResponseModel ToModel()
        {
            return new ResponseModel
            {
                QuestionId = QuestionId,
                ChoiceId = ChoiceId,
                Text = Value
            };
        }
    }
}
