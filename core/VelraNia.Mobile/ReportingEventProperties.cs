/*
 * Holds string constants for reporting property names, which fit the string keys of the properties
 * dictionaries that IReportingService takes. Only the value is data, and many values differ from
 * their member names, such as "Back Stack Count", "CustomDetectorIsOperational" or "IsMemoryLow".
 * Renaming a member therefore changes nothing at run time, while editing a value changes the key
 * text.
 */
namespace VelraNia.Mobile
{
    public static class ReportingEventProperties
    {
        public const string Area = "Area";
        public const string BackStackCount = "Back Stack Count";
        public const string Battery = "Battery";
        /// <summary>
        /// "ClockEventId" differs in case from the push payload key clockEventId in
        /// PushNotificationConstants, so the two are separate strings.
        /// </summary>
        public const string ClockEventId = "ClockEventId";
        public const string ClockEventBreakId = "ClockEventBreakId";
        public const string Culture = "Culture";
        public const string CustomDetector = "CustomDetectorIsOperational";
        /// <summary>
        /// Has the same text as ReportingEvents.CustomerChanged, so "Customer Changed" appears both
        /// as a property name here and as an event name there.
        /// </summary>
        public const string CustomerChanged = "Customer Changed";
        public const string Delta = "Delta";
        public const string EmployeeId = "EmployeeId";
        public const string Enabled = "Enabled";
        public const string End = "End";
        public const string FaceDetection = "FaceDetectorIsOperational";
        public const string File = "File";
        public const string Forced = "Forced";
        public const string GroupId = "GroupId";
        public const string JobId = "JobId";
        public const string MemoryLow = "IsMemoryLow";
        public const string Language = "Language";
        public const string Latitude = "Latitude";
        public const string LocalClockEventId = "LocalClockEventId";
        public const string LocalClockEventBreakId = "LocalClockEventBreakId";
        public const string LocationStatus = "Location Status";
        public const string Longitude = "Longitude";
        public const string Method = "Method";
        public const string NetworkStatus = "Network Status";
        public const string Option = "Option";
        public const string PortraitMode = "PortraitMode";
        public const string QuestionCount = "Question Count";
        public const string QuestionId = "QuestionId";
        public const string Result = "Result";
        public const string Source = "Source";
        public const string Start = "Start";
        /// <summary>
        /// "Start Time" is a separate key from Start, whose value is "Start"; the two must not be
        /// swapped.
        /// </summary>
        public const string StartTime = "Start Time";
        public const string Status = "Status";
        public const string SurveyId = "SurveyId";
        public const string TakePicture = "Take Picture Button";
        public const string TimeZone = "TimeZone";
        public const string TotalDuration = "Total Duration";
        public const string Trigger = "Trigger";
        public const string TriggerType = "TriggerType";
        public const string Type = "Type";
        public const string User = "User";
        public const string UserAction = "User Action";
        public const string UserLogoutInfo = "UserLogoutInfo";
        public const string View = "View";
        public const string Reminder = "Reminder";
        public const string LeftJob = "Left Job";
        public const string Customer = "Customer";
        public const string Schedule = "Schedule";
        public const string OnSite = "On Site";
        /// <summary>
        /// "Clock Out" is not the same text as ReportingEvents.ClockedOut, which is "Clocked Out",
        /// so the two strings are not interchangeable.
        /// </summary>
        public const string ClockOut = "Clock Out";
        public const string Message = "Message";
        /// <summary>
        /// The three workflow values differ only in the clock-in entry point they name: the time
        /// clock, a scheduled shift or a job card.
        /// </summary>
        public const string TimeClockClockInWorkflow = "Time Clock Clock In Workflow";
        public const string ScheduleShiftClockInWorkflow = "Schedule Shift Clock In Workflow";
        public const string JobCardClockInWorkflow = "Job Card Clock In Workflow";
    }
}
