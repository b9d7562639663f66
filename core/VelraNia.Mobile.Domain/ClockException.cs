namespace VelraNia.Mobile.Domain
{
    public class ClockException : IDataAccessCompare<ClockException>
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int LocalClockEventId { get; set; }

        public int EmployeeId { get; set; }

        public byte ExceptionType { get; set; }

        /// <summary>
        /// Id is not compared because it is an auto-incremented local key. Only the event, the
        /// employee and the exception type decide a difference.
        /// </summary>
        public bool AreDifferent(ClockException data)
        {
            return
                this.LocalClockEventId != data.LocalClockEventId ||
                this.EmployeeId != data.EmployeeId ||
                this.ExceptionType != data.ExceptionType;
        }
    }
}
