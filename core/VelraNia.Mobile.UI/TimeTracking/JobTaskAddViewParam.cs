/*
 * Carries an optional quote, job and customer id together as one parameter object. Any argument
 * left out stays null.
 */
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.UI.TimeTracking
{
    public class JobTaskAddViewParam
    {
        public Job Job { get; set; }
        public int? CustomerId { get; set; }
        public Quote Quote { get; set; }

        public JobTaskAddViewParam(Quote quote = null, Job job = null, int? customerId = null)
        {
            this.Quote = quote;
            this.Job = job;
            this.CustomerId = customerId;
        }
    }
}
