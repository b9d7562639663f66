/*
 * Joins a job id to an integer invoice id and carries sync and deletion flags. AreDifferent
 * compares all of these except the Id key.
 */
namespace VelraNia.Mobile.Domain
{
    public class InvoiceJob : IDataAccessCompare<InvoiceJob>
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }
        public int JobId { get; set; }
        public int InvoiceId { get; set; }
        public bool IsSynced { get; set; }
        public bool IsDeleted { get; set; }

        public bool AreDifferent(InvoiceJob data)
        {
            return JobId != data.JobId ||
                   InvoiceId != data.InvoiceId ||
                   IsSynced != data.IsSynced ||
                   IsDeleted != data.IsDeleted;
        }
    }
}
