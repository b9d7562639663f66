/*
 * Lists event names for reporting. Regions group them into GPS tracking, login, clock events,
 * jobs, tasks, customers, kiosk, time, schedule, time off, support, reminders and localization.
 * Quote, notification and a few app events sit outside any region. Each value is the reported text
 * and often differs from the member name, so renaming a member is harmless, while changing a value
 * changes the reported event name.
 */
namespace VelraNia.Mobile
{
    public static class ReportingEvents
    {
        /// <summary>
        /// SurveyQuestions is reported as "Attestation Questions", so the member name and the
        /// reported text use different words.
        /// </summary>
        public const string SurveyQuestions = "Attestation Questions";
        public const string AppUpdated = "Updating from Dialog";
        public const string LowMemory = "Low Memory";
        public const string FaceCamera = "Camera";
        public const string FaceAttachment = "Face Attachment";
        public const string FaceAttachmentBlob = "Face Attachment Blob";

        #region Gps Tracking Events

        public const string InvalidGpsTrak = "Invalid GpsTrak";
        /// <summary>
        /// The value spells GpsTrackJobService with "ck", while the GpsTrack constant below reports
        /// "GPSTrak". Both spellings are literal text and must be kept as they are.
        /// </summary>
        public const string GpsStopped = "GpsTrackJobService Stopped";
        public const string GpsTrack = "GPSTrak";
        public const string GooglePlayMissing = "Play Services Missing";
        public const string GoogleNoPlay = "No Google Play";

        #endregion

        #region Login

        public const string LoginMagicLink = "Magic Sign In Sent";
        public const string Login = "Login";
        public const string LoginActivity = "Login Activity";
        public const string LoginSignUp = "Signup Link Tapped";
        public const string LoginLoggedOut = "User Logged Out";
        public const string ResetPasswordWorkFlow = "Reset password workflow started";

        #endregion

        #region Crew Clock Events

        /// <summary>
        /// ClockedIn, BreakStarted, BreakEnded and ClockedOut share their names with
        /// IReportingService methods that take no event name. Switched, ForcedClockOut and
        /// ClockEventChanged have no method of the same name.
        /// </summary>
        public const string ClockedIn = "Clocked In";
        public const string BreakStarted = "Break Started";
        public const string BreakEnded = "Break Ended";
        public const string Switched = "Switched";
        public const string ClockedOut = "Clocked Out";
        public const string ForcedClockOut = "Forced Clock Out";
        public const string ClockEventChanged = "ClockEvent Changed";

        #endregion

        #region Job
        public const string JobChanged = "Job Changed";
        public const string JobStageOffLine = "Edit Job Stage Tapped Offline";
        public const string JobEditOffline = "Edit Job Tapped Offline";
        public const string JobCreateFromQuote = "Create Job From Quote Tapped";
        public const string JobStageUpdated = "Job Stage Updated";
        /// <summary>
        /// "Clocked in From Job" is distinct from ScheduleClockInEvent ("Clocked in from
        /// Scheduler") and CrewClockClockIn ("CrewClock Clock In"). Their capitalisation differs,
        /// so copy values exactly.
        /// </summary>
        public const string ClockedInFromJob = "Clocked in From Job";
        public const string GetDirectionsSelectedOnJobCard = "Get Directions Selected on Job Card";
        #endregion

        #region Task

        public const string TaskCreated = "Task Created";
        public const string CommentChanged = "Comment Changed";

        #endregion

        #region Customer

        /// <summary>
        /// Same text as ReportingEventProperties.CustomerChanged, so one string is an event name
        /// here and a property name there.
        /// </summary>
        public const string CustomerChanged = "Customer Changed";
        public const string CustomerListViewed = "Customer List Viewed";
        public const string CustomerCardViewed = "Customer Card Viewed";
        public const string GetDirectionsSelectedOnCustomerCard = "Get Directions Selected on Customer Card";
        public const string ContactChanged = "Contact Changed";
        #endregion

        #region CrewClockClock

        public const string CrewClockClockIn = "CrewClock Clock In";
        /// <summary>
        /// KioskBadState reports only "Bad State", without the Kiosk prefix that the other kiosk
        /// events carry in their values.
        /// </summary>
        public const string KioskBadState = "Bad State";
        public const string KioskStarted = "Kiosk Started";
        public const string KioskFinished = "Kiosk Finished";
        public const string KioskClockedIn = "Kiosk Clocked In";
        public const string KioskNoGoogleApi = "Kiosk No Google API";
        public const string KioskFaceCaptureNull = "Kiosk Face Capture Null";
        public const string WhosWorkingNowViewed = "Whos Working Now Viewed";

        #endregion

        #region Time

        /// <summary>
        /// TimeSheetChanged reports "Timesheet Changed", so the capital S of the member name is not
        /// in the value.
        /// </summary>
        public const string TimeSheetChanged = "Timesheet Changed";
        /// <summary>
        /// TimeChange reports "Relevant Time Change", not the member name.
        /// </summary>
        public const string TimeChange = "Relevant Time Change";
        public const string TimesheetsViewed = "Timesheets Viewed";
        public const string TimesheetShiftViewed = "Timesheet Shift Viewed";
        public const string CreateTimesheetShiftButtonTapped = "Create Timesheet Shift button tapped";
        public const string TimesheetShiftCreated = "Timesheet Shift Created";
        public const string EditTimesheetShiftButtonTapped = "Edit Timesheet Shift button tapped";
        public const string TimesheetShiftEdited = "Timesheet Shift Edited";
        public const string TimesheetShiftDeleted = "Timesheet Shift Deleted";

        #endregion

        #region Schedule

        public const string ScheduleChange = "Schedule Change";
        public const string ScheduleNotify = "Schedule Notify";
        public const string ScheduleClockInEvent = "Clocked in from Scheduler";
        public const string SchedulePageViewed = "Schedule Page Viewed";
        public const string ScheduledShiftViewed = "Scheduled Shift Viewed";
        public const string GetDirectionsSelectedOnScheduleShift = "Get Directions selected on Schedule Shift";
        #endregion

        #region Time Off
        public const string TimeOffSubmitted = "Time Off Request Submitted";
        public const string TimeOffCanceled = "Time Off Request Canceled";
        public const string TimeOffPageViewed = "Time Off Page Viewed";

        #endregion

        /// <summary>
        /// The quote and notification events from here to the Support region belong to no region.
        /// </summary>
        public const string QuoteCreate = "Quote Created";
        public const string QuoteEdit = "Quote Edited";
        public const string QuoteUpdateStatus = "Update Quote Status Tapped";
        public const string QuoteSend = "Send Quote Tapped";
        /// <summary>
        /// This value ends with a period, unlike the others, and the period is part of the event
        /// name.
        /// </summary>
        public const string QuoteDetailsEdit = "Edit Quote from quote details tapped.";
        public const string NotificationPageViewed = "Notification Page Viewed";
        public const string NotificationSelected = "Notification Selected";
        public const string UserSelectedAPushNotification = "User Selected a Push Notification";

        #region Support

        public const string SupportRequested = "Support Requested";

        #endregion
        

        #region Reminders

        /// <summary>
        /// ReminderAdded reports the tap "Add Reminder Tapped"; saving a reminder has its own name,
        /// ReminderSaved.
        /// </summary>
        public const string ReminderAdded = "Add Reminder Tapped";
        public const string ReminderChanged = "Reminder Toggled";
        public const string ReminderSaved = "Reminder Saved";
        public const string ReminderDeleted = "Reminder Deleted";

        #endregion

        #region Localization

        public const string LanguageChanged = "Language Changed";
        #endregion

        /// <summary>
        /// Sits outside any region, after Localization, at the end of the class.
        /// </summary>
        public const string LocationServicesPromptAtClockIn = "Location Services Prompt at Clock In";
    }
}
