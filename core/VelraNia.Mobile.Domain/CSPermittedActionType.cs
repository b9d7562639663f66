/*
 * Integer codes for permitted actions, numbered 0 to 15. It also has alias names that reuse
 * existing codes instead of adding new ones.
 */
namespace VelraNia.Mobile.Domain
{
    public static class CSPermittedActionType
    {
        public const int ViewTime = 0;

        public const int EditTime = 1;

        public const int ViewSchedule = 2;

        public const int EditSchedule = 3;

        public const int ViewWhosWorking = 4;

        public const int ViewReports = 5;

        public const int MobileCrewManage = 6;

        public const int ApproveTime = 7;

        public const int ManageTimeOff = 8;

        public const int EditJobs = 9;

        public const int ViewQuotes = 10;

        public const int EditQuotes = 11;

        public const int ViewInvoices = 12;

        public const int EditInvoices = 13;

        public const int EditCustomers = 14;

        public const int EditNotes = 15;

        /// <summary>
        /// Aliases for the first four codes: View is 0, Edit is 1, View_Schedule is 2 and
        /// Edit_Schedule is 3. Either name therefore matches the same stored value.
        /// </summary>
        public const int View = ViewTime;

        public const int Edit = EditTime;

        public const int View_Schedule = ViewSchedule;

        public const int Edit_Schedule = EditSchedule;
    }
}
