namespace VelraNia.Mobile.UI {
    public partial class LocalizedStrings {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VelraNia.Mobile.UI.LocalizedStrings", typeof(LocalizedStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string Accepted {
            get {
                return ResourceManager.GetString("Accepted", resourceCulture);
            }
        }

        public static string Account {
            get {
                return ResourceManager.GetString("Account", resourceCulture);
            }
        }

        public static string AccurateToIntMeters {
            get {
                return ResourceManager.GetString("AccurateToIntMeters", resourceCulture);
            }
        }

        public static string Action {
            get {
                return ResourceManager.GetString("Action", resourceCulture);
            }
        }

        public static string ActionBased {
            get {
                return ResourceManager.GetString("ActionBased", resourceCulture);
            }
        }

        public static string AddAComment {
            get {
                return ResourceManager.GetString("AddAComment", resourceCulture);
            }
        }

        public static string AddACommentDotDotDot {
            get {
                return ResourceManager.GetString("AddACommentDotDotDot", resourceCulture);
            }
        }

        public static string AddAnAttachment {
            get {
                return ResourceManager.GetString("AddAnAttachment", resourceCulture);
            }
        }

        public static string AddAnAttachmentDotDotDot {
            get {
                return ResourceManager.GetString("AddAnAttachmentDotDotDot", resourceCulture);
            }
        }

        public static string AddANoteDotDotDot {
            get {
                return ResourceManager.GetString("AddANoteDotDotDot", resourceCulture);
            }
        }

        public static string AddATimesheetNoteForThisShift {
            get {
                return ResourceManager.GetString("AddATimesheetNoteForThisShift", resourceCulture);
            }
        }

        public static string AddAttachment {
            get {
                return ResourceManager.GetString("AddAttachment", resourceCulture);
            }
        }

        public static string AddBreak {
            get {
                return ResourceManager.GetString("AddBreak", resourceCulture);
            }
        }

        public static string AddContact {
            get {
                return ResourceManager.GetString("AddContact", resourceCulture);
            }
        }

        public static string AddFiles {
            get {
                return ResourceManager.GetString("AddFiles", resourceCulture);
            }
        }

        public static string AddingAttachment {
            get {
                return ResourceManager.GetString("AddingAttachment", resourceCulture);
            }
        }

        public static string AddLineItem {
            get {
                return ResourceManager.GetString("AddLineItem", resourceCulture);
            }
        }

        public static string AddPhone {
            get {
                return ResourceManager.GetString("AddPhone", resourceCulture);
            }
        }

        public static string AddReminder {
            get {
                return ResourceManager.GetString("AddReminder", resourceCulture);
            }
        }

        public static string Address {
            get {
                return ResourceManager.GetString("Address", resourceCulture);
            }
        }

        public static string AddSchedule {
            get {
                return ResourceManager.GetString("AddSchedule", resourceCulture);
            }
        }

        public static string AddTime {
            get {
                return ResourceManager.GetString("AddTime", resourceCulture);
            }
        }

        public static string Alert {
            get {
                return ResourceManager.GetString("Alert", resourceCulture);
            }
        }

        public static string AllCustomers {
            get {
                return ResourceManager.GetString("AllCustomers", resourceCulture);
            }
        }

        public static string AllDay {
            get {
                return ResourceManager.GetString("AllDay", resourceCulture);
            }
        }

        public static string AllEmployees {
            get {
                return ResourceManager.GetString("AllEmployees", resourceCulture);
            }
        }

        public static string AllFollowing {
            get {
                return ResourceManager.GetString("AllFollowing", resourceCulture);
            }
        }

        public static string AllJobs {
            get {
                return ResourceManager.GetString("AllJobs", resourceCulture);
            }
        }

        public static string AllShiftsInSeries {
            get {
                return ResourceManager.GetString("AllShiftsInSeries", resourceCulture);
            }
        }

        public static string AllShiftsInTheSeriesWillBeDeleted {
            get {
                return ResourceManager.GetString("AllShiftsInTheSeriesWillBeDeleted", resourceCulture);
            }
        }

        public static string AllShiftsInTheSeriesWillBeUpdated {
            get {
                return ResourceManager.GetString("AllShiftsInTheSeriesWillBeUpdated", resourceCulture);
            }
        }

        public static string AllTasks {
            get {
                return ResourceManager.GetString("AllTasks", resourceCulture);
            }
        }

        public static string Always {
            get {
                return ResourceManager.GetString("Always", resourceCulture);
            }
        }

        public static string Am {
            get {
                return ResourceManager.GetString("Am", resourceCulture);
            }
        }

        public static string AmountOfTime {
            get {
                return ResourceManager.GetString("AmountOfTime", resourceCulture);
            }
        }

        public static string ANetworkConnectionIsRequiredToCreateQuote {
            get {
                return ResourceManager.GetString("ANetworkConnectionIsRequiredToCreateQuote", resourceCulture);
            }
        }

        public static string ANetworkConnectionIsRequiredToPerformThisTaskPleaseTryAgainLater {
            get {
                return ResourceManager.GetString("ANetworkConnectionIsRequiredToPerformThisTaskPleaseTryAgainLater", resourceCulture);
            }
        }

        public static string ANetworkConnectionIsRequiredToSaveEmailSettings {
            get {
                return ResourceManager.GetString("ANetworkConnectionIsRequiredToSaveEmailSettings", resourceCulture);
            }
        }

        public static string ANetworkConnectionIsRequiredToSyncTime {
            get {
                return ResourceManager.GetString("ANetworkConnectionIsRequiredToSyncTime", resourceCulture);
            }
        }

        public static string ANetworkConnectionIsRequiredToUpdateTheJobStage {
            get {
                return ResourceManager.GetString("ANetworkConnectionIsRequiredToUpdateTheJobStage", resourceCulture);
            }
        }

        public static string ANetworkConnectionIsRequiredToUploadAttachments {
            get {
                return ResourceManager.GetString("ANetworkConnectionIsRequiredToUploadAttachments", resourceCulture);
            }
        }

        public static string AnyAssociationsWithCustomersOrQuoteWillBeBrokenAfterChangingThisJob {
            get {
                return ResourceManager.GetString("AnyAssociationsWithCustomersOrQuoteWillBeBrokenAfterChangingThisJob", resourceCulture);
            }
        }

        public static string AppInfo {
            get {
                return ResourceManager.GetString("AppInfo", resourceCulture);
            }
        }

        public static string Approved {
            get {
                return ResourceManager.GetString("Approved", resourceCulture);
            }
        }

        public static string ApprovedRequests {
            get {
                return ResourceManager.GetString("ApprovedRequests", resourceCulture);
            }
        }

        public static string AppVersion {
            get {
                return ResourceManager.GetString("AppVersion", resourceCulture);
            }
        }

        public static string AreYourSureYouWantToDiscardYourChanges {
            get {
                return ResourceManager.GetString("AreYourSureYouWantToDiscardYourChanges", resourceCulture);
            }
        }

        public static string AreYouSure {
            get {
                return ResourceManager.GetString("AreYouSure", resourceCulture);
            }
        }

        public static string AreYouSureYouWantToCreateAShiftForThem {
            get {
                return ResourceManager.GetString("AreYouSureYouWantToCreateAShiftForThem", resourceCulture);
            }
        }

        public static string AreYouSureYouWantToDeleteThisComment {
            get {
                return ResourceManager.GetString("AreYouSureYouWantToDeleteThisComment", resourceCulture);
            }
        }

        public static string AreYouSureYouWantToDeleteThisReminder {
            get {
                return ResourceManager.GetString("AreYouSureYouWantToDeleteThisReminder", resourceCulture);
            }
        }

        public static string AreYouSureYouWantToDeleteThisScheduleThisActionCannotBeUndone {
            get {
                return ResourceManager.GetString("AreYouSureYouWantToDeleteThisScheduleThisActionCannotBeUndone", resourceCulture);
            }
        }

        public static string AreYouSureYouWantToDiscardYourChanges {
            get {
                return ResourceManager.GetString("AreYouSureYouWantToDiscardYourChanges", resourceCulture);
            }
        }

        public static string AreYouSureYouWishToCancelThisRequestAllProgressForThisRequestWillBeDiscarded {
            get {
                return ResourceManager.GetString("AreYouSureYouWishToCancelThisRequestAllProgressForThisRequestWillBeDiscarded", resourceCulture);
            }
        }

        public static string AreYouSureYouWishToDeleteThisAttachment {
            get {
                return ResourceManager.GetString("AreYouSureYouWishToDeleteThisAttachment", resourceCulture);
            }
        }

        public static string AsASummaryOnceADay {
            get {
                return ResourceManager.GetString("AsASummaryOnceADay", resourceCulture);
            }
        }

        public static string AServerErrorHasOccurredPleaseTryYourRequestAgain {
            get {
                return ResourceManager.GetString("AServerErrorHasOccurredPleaseTryYourRequestAgain", resourceCulture);
            }
        }

        public static string Attachment {
            get {
                return ResourceManager.GetString("Attachment", resourceCulture);
            }
        }

        public static string AttachmentDeleted {
            get {
                return ResourceManager.GetString("AttachmentDeleted", resourceCulture);
            }
        }

        public static string AttachmentDetails {
            get {
                return ResourceManager.GetString("AttachmentDetails", resourceCulture);
            }
        }

        public static string AttachmentPermission {
            get {
                return ResourceManager.GetString("AttachmentPermission", resourceCulture);
            }
        }

        public static string Attachments {
            get {
                return ResourceManager.GetString("Attachments", resourceCulture);
            }
        }

        public static string AUserIsAlreadyLoggedIn {
            get {
                return ResourceManager.GetString("AUserIsAlreadyLoggedIn", resourceCulture);
            }
        }

        public static string AutoLunchIsDisabled {
            get {
                return ResourceManager.GetString("AutoLunchIsDisabled", resourceCulture);
            }
        }

        public static string AutomaticallyInsertsABreakWithASetDurationIntoEachDayWorked {
            get {
                return ResourceManager.GetString("AutomaticallyInsertsABreakWithASetDurationIntoEachDayWorked", resourceCulture);
            }
        }

        public static string AutomaticLunches {
            get {
                return ResourceManager.GetString("AutomaticLunches", resourceCulture);
            }
        }

        public static string Available {
            get {
                return ResourceManager.GetString("Available", resourceCulture);
            }
        }

        public static string AwaitingPayment {
            get {
                return ResourceManager.GetString("AwaitingPayment", resourceCulture);
            }
        }

        public static string Back {
            get {
                return ResourceManager.GetString("Back", resourceCulture);
            }
        }

        public static string BadDebt {
            get {
                return ResourceManager.GetString("BadDebt", resourceCulture);
            }
        }

        public static string BeforeWereFinished {
            get {
                return ResourceManager.GetString("BeforeWereFinished", resourceCulture);
            }
        }

        public static string BiWeekly {
            get {
                return ResourceManager.GetString("BiWeekly", resourceCulture);
            }
        }

        public static string BracketNoJobSelectedBracket {
            get {
                return ResourceManager.GetString("BracketNoJobSelectedBracket", resourceCulture);
            }
        }

        public static string BracketNoTaskSelectedBracket {
            get {
                return ResourceManager.GetString("BracketNoTaskSelectedBracket", resourceCulture);
            }
        }

        public static string BracketTapToSelectTaskBracket {
            get {
                return ResourceManager.GetString("BracketTapToSelectTaskBracket", resourceCulture);
            }
        }

        public static string Break {
            get {
                return ResourceManager.GetString("Break", resourceCulture);
            }
        }

        public static string Breaks {
            get {
                return ResourceManager.GetString("Breaks", resourceCulture);
            }
        }

        public static string BreakStartTimesMustComeBeforeTheirEndTimes {
            get {
                return ResourceManager.GetString("BreakStartTimesMustComeBeforeTheirEndTimes", resourceCulture);
            }
        }

        public static string BreakTimesMustFallWithinTheStartAndEndOfThisTimeSegment {
            get {
                return ResourceManager.GetString("BreakTimesMustFallWithinTheStartAndEndOfThisTimeSegment", resourceCulture);
            }
        }

        public static string Business {
            get {
                return ResourceManager.GetString("Business", resourceCulture);
            }
        }

        public static string Bytes {
            get {
                return ResourceManager.GetString("Bytes", resourceCulture);
            }
        }

        public static string Calendar {
            get {
                return ResourceManager.GetString("Calendar", resourceCulture);
            }
        }

        public static string CalendarBased {
            get {
                return ResourceManager.GetString("CalendarBased", resourceCulture);
            }
        }

        public static string Call {
            get {
                return ResourceManager.GetString("Call", resourceCulture);
            }
        }

        public static string CameraPermissionNeeded {
            get {
                return ResourceManager.GetString("CameraPermissionNeeded", resourceCulture);
            }
        }

        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }

        public static string Canceled {
            get {
                return ResourceManager.GetString("Canceled", resourceCulture);
            }
        }

        public static string CancelTimeOffRequest {
            get {
                return ResourceManager.GetString("CancelTimeOffRequest", resourceCulture);
            }
        }

        public static string CannotAccessCompanyIdForAnonymousUser {
            get {
                return ResourceManager.GetString("CannotAccessCompanyIdForAnonymousUser", resourceCulture);
            }
        }

        public static string CannotAccessEmployeeIdForAnonymousUser {
            get {
                return ResourceManager.GetString("CannotAccessEmployeeIdForAnonymousUser", resourceCulture);
            }
        }

        public static string CannotAddJobWhileOffline {
            get {
                return ResourceManager.GetString("CannotAddJobWhileOffline", resourceCulture);
            }
        }

        public static string CannotAddQuoteWhileOffline {
            get {
                return ResourceManager.GetString("CannotAddQuoteWhileOffline", resourceCulture);
            }
        }

        public static string CannotCancelRequest {
            get {
                return ResourceManager.GetString("CannotCancelRequest", resourceCulture);
            }
        }

        public static string CannotDisplayTheJobLocationAtThisTimePleaseTryAgainLater {
            get {
                return ResourceManager.GetString("CannotDisplayTheJobLocationAtThisTimePleaseTryAgainLater", resourceCulture);
            }
        }

        public static string CannotEditJobWhileOffline {
            get {
                return ResourceManager.GetString("CannotEditJobWhileOffline", resourceCulture);
            }
        }

        public static string CannotEditTime {
            get {
                return ResourceManager.GetString("CannotEditTime", resourceCulture);
            }
        }

        public static string CannotSaveJobSomethingWentWrong {
            get {
                return ResourceManager.GetString("CannotSaveJobSomethingWentWrong", resourceCulture);
            }
        }

        public static string Change {
            get {
                return ResourceManager.GetString("Change", resourceCulture);
            }
        }

        public static string ChangesRequested {
            get {
                return ResourceManager.GetString("ChangesRequested", resourceCulture);
            }
        }

        public static string Chat {
            get {
                return ResourceManager.GetString("Chat", resourceCulture);
            }
        }

        public static string ChooseAnApplication {
            get {
                return ResourceManager.GetString("ChooseAnApplication", resourceCulture);
            }
        }

        public static string City {
            get {
                return ResourceManager.GetString("City", resourceCulture);
            }
        }

        public static string Clock {
            get {
                return ResourceManager.GetString("Clock", resourceCulture);
            }
        }

        public static string ClockCrewIn {
            get {
                return ResourceManager.GetString("ClockCrewIn", resourceCulture);
            }
        }

        public static string ClockCrewOut {
            get {
                return ResourceManager.GetString("ClockCrewOut", resourceCulture);
            }
        }

        public static string ClockedIn {
            get {
                return ResourceManager.GetString("ClockedIn", resourceCulture);
            }
        }

        public static string ClockedOut {
            get {
                return ResourceManager.GetString("ClockedOut", resourceCulture);
            }
        }

        public static string ClockIn {
            get {
                return ResourceManager.GetString("ClockIn", resourceCulture);
            }
        }

        public static string ClockingIn {
            get {
                return ResourceManager.GetString("ClockingIn", resourceCulture);
            }
        }

        public static string ClockingOut {
            get {
                return ResourceManager.GetString("ClockingOut", resourceCulture);
            }
        }

        public static string ClockOut {
            get {
                return ResourceManager.GetString("ClockOut", resourceCulture);
            }
        }

        public static string ClockOutQuestions {
            get {
                return ResourceManager.GetString("ClockOutQuestions", resourceCulture);
            }
        }

        public static string ClockTime {
            get {
                return ResourceManager.GetString("ClockTime", resourceCulture);
            }
        }

        public static string Close {
            get {
                return ResourceManager.GetString("Close", resourceCulture);
            }
        }

        public static string Code {
            get {
                return ResourceManager.GetString("Code", resourceCulture);
            }
        }

        public static string Comment {
            get {
                return ResourceManager.GetString("Comment", resourceCulture);
            }
        }

        public static string Comments {
            get {
                return ResourceManager.GetString("Comments", resourceCulture);
            }
        }

        public static string CompanyName {
            get {
                return ResourceManager.GetString("CompanyName", resourceCulture);
            }
        }

        public static string CompanySettings {
            get {
                return ResourceManager.GetString("CompanySettings", resourceCulture);
            }
        }

        public static string CompleteClockInInt {
            get {
                return ResourceManager.GetString("CompleteClockInInt", resourceCulture);
            }
        }

        public static string CompleteClockOut {
            get {
                return ResourceManager.GetString("CompleteClockOut", resourceCulture);
            }
        }

        public static string Completed {
            get {
                return ResourceManager.GetString("Completed", resourceCulture);
            }
        }

        public static string CompleteSwitchInt {
            get {
                return ResourceManager.GetString("CompleteSwitchInt", resourceCulture);
            }
        }

        public static string Conditions {
            get {
                return ResourceManager.GetString("Conditions", resourceCulture);
            }
        }

        public static string Contact {
            get {
                return ResourceManager.GetString("Contact", resourceCulture);
            }
        }

        public static string ContactDetails {
            get {
                return ResourceManager.GetString("ContactDetails", resourceCulture);
            }
        }

        public static string Contacts {
            get {
                return ResourceManager.GetString("Contacts", resourceCulture);
            }
        }

        public static string ContactSuccessfullySaved {
            get {
                return ResourceManager.GetString("ContactSuccessfullySaved", resourceCulture);
            }
        }

        public static string ContactUs {
            get {
                return ResourceManager.GetString("ContactUs", resourceCulture);
            }
        }

        public static string Continue {
            get {
                return ResourceManager.GetString("Continue", resourceCulture);
            }
        }

        public static string ContinueClockOut {
            get {
                return ResourceManager.GetString("ContinueClockOut", resourceCulture);
            }
        }

        public static string CouldntLoadJobDetails {
            get {
                return ResourceManager.GetString("CouldntLoadJobDetails", resourceCulture);
            }
        }

        public static string CouldntObtainLocations {
            get {
                return ResourceManager.GetString("CouldntObtainLocations", resourceCulture);
            }
        }

        public static string Country {
            get {
                return ResourceManager.GetString("Country", resourceCulture);
            }
        }

        public static string CreateJob {
            get {
                return ResourceManager.GetString("CreateJob", resourceCulture);
            }
        }

        public static string CreateQuote {
            get {
                return ResourceManager.GetString("CreateQuote", resourceCulture);
            }
        }

        public static string CrewBreakFinished {
            get {
                return ResourceManager.GetString("CrewBreakFinished", resourceCulture);
            }
        }

        public static string CrewClock {
            get {
                return ResourceManager.GetString("CrewClock", resourceCulture);
            }
        }

        public static string CrewClockedIn {
            get {
                return ResourceManager.GetString("CrewClockedIn", resourceCulture);
            }
        }

        public static string CrewFromDate {
            get {
                return ResourceManager.GetString("CrewFromDate", resourceCulture);
            }
        }

        public static string CrewOnBreak {
            get {
                return ResourceManager.GetString("CrewOnBreak", resourceCulture);
            }
        }

        public static string CrewSelectedInt {
            get {
                return ResourceManager.GetString("CrewSelectedInt", resourceCulture);
            }
        }

        public static string CrewSwitched {
            get {
                return ResourceManager.GetString("CrewSwitched", resourceCulture);
            }
        }

        public static string Customer {
            get {
                return ResourceManager.GetString("Customer", resourceCulture);
            }
        }

        public static string CustomerDetails {
            get {
                return ResourceManager.GetString("CustomerDetails", resourceCulture);
            }
        }

        public static string CustomerDetailsAreUnavailableOffline {
            get {
                return ResourceManager.GetString("CustomerDetailsAreUnavailableOffline", resourceCulture);
            }
        }

        public static string CustomerEdit {
            get {
                return ResourceManager.GetString("CustomerEdit", resourceCulture);
            }
        }

        public static string CustomerMustBeSyncedBeforeFollowing {
            get {
                return ResourceManager.GetString("CustomerMustBeSyncedBeforeFollowing", resourceCulture);
            }
        }

        public static string Customers {
            get {
                return ResourceManager.GetString("Customers", resourceCulture);
            }
        }

        public static string CustomerSavedSuccessfully {
            get {
                return ResourceManager.GetString("CustomerSavedSuccessfully", resourceCulture);
            }
        }

        public static string CustomerSupportRequest {
            get {
                return ResourceManager.GetString("CustomerSupportRequest", resourceCulture);
            }
        }

        public static string CustomerType {
            get {
                return ResourceManager.GetString("CustomerType", resourceCulture);
            }
        }

        public static string Daily {
            get {
                return ResourceManager.GetString("Daily", resourceCulture);
            }
        }

        public static string DailyAtTime {
            get {
                return ResourceManager.GetString("DailyAtTime", resourceCulture);
            }
        }

        public static string DashDashDashDashDash {
            get {
                return ResourceManager.GetString("DashDashDashDashDash", resourceCulture);
            }
        }

        public static string DateAndTime {
            get {
                return ResourceManager.GetString("DateAndTime", resourceCulture);
            }
        }

        public static string DaySuffix {
            get {
                return ResourceManager.GetString("DaySuffix", resourceCulture);
            }
        }

        public static string Declined {
            get {
                return ResourceManager.GetString("Declined", resourceCulture);
            }
        }

        public static string DeclinedRequests {
            get {
                return ResourceManager.GetString("DeclinedRequests", resourceCulture);
            }
        }

        public static string Delete {
            get {
                return ResourceManager.GetString("Delete", resourceCulture);
            }
        }

        public static string DeleteAttachmentQuestion {
            get {
                return ResourceManager.GetString("DeleteAttachmentQuestion", resourceCulture);
            }
        }

        public static string DeleteComment {
            get {
                return ResourceManager.GetString("DeleteComment", resourceCulture);
            }
        }

        public static string Deleted {
            get {
                return ResourceManager.GetString("Deleted", resourceCulture);
            }
        }

        public static string DeleteReminder {
            get {
                return ResourceManager.GetString("DeleteReminder", resourceCulture);
            }
        }

        public static string DeleteSchedule {
            get {
                return ResourceManager.GetString("DeleteSchedule", resourceCulture);
            }
        }

        public static string DeletingScheduleEventPleaseWait {
            get {
                return ResourceManager.GetString("DeletingScheduleEventPleaseWait", resourceCulture);
            }
        }

        public static string Departments {
            get {
                return ResourceManager.GetString("Departments", resourceCulture);
            }
        }

        public static string Description {
            get {
                return ResourceManager.GetString("Description", resourceCulture);
            }
        }

        public static string Details {
            get {
                return ResourceManager.GetString("Details", resourceCulture);
            }
        }

        public static string DeviceSettings {
            get {
                return ResourceManager.GetString("DeviceSettings", resourceCulture);
            }
        }

        public static string Disabled {
            get {
                return ResourceManager.GetString("Disabled", resourceCulture);
            }
        }

        public static string Discard {
            get {
                return ResourceManager.GetString("Discard", resourceCulture);
            }
        }

        public static string DiscardAndLeave {
            get {
                return ResourceManager.GetString("DiscardAndLeave", resourceCulture);
            }
        }

        public static string DiscardChanges {
            get {
                return ResourceManager.GetString("DiscardChanges", resourceCulture);
            }
        }

        public static string DiscardChangesAndLeave {
            get {
                return ResourceManager.GetString("DiscardChangesAndLeave", resourceCulture);
            }
        }

        public static string DiscardResponses {
            get {
                return ResourceManager.GetString("DiscardResponses", resourceCulture);
            }
        }

        public static string DiscardUnsavedChanges {
            get {
                return ResourceManager.GetString("DiscardUnsavedChanges", resourceCulture);
            }
        }

        public static string Discount {
            get {
                return ResourceManager.GetString("Discount", resourceCulture);
            }
        }

        public static string DollarSign {
            get {
                return ResourceManager.GetString("DollarSign", resourceCulture);
            }
        }

        public static string Done {
            get {
                return ResourceManager.GetString("Done", resourceCulture);
            }
        }

        public static string DontKnowTimeRoundingValue {
            get {
                return ResourceManager.GetString("DontKnowTimeRoundingValue", resourceCulture);
            }
        }

        public static string Draft {
            get {
                return ResourceManager.GetString("Draft", resourceCulture);
            }
        }

        public static string Dt {
            get {
                return ResourceManager.GetString("Dt", resourceCulture);
            }
        }

        public static string Earlier {
            get {
                return ResourceManager.GetString("Earlier", resourceCulture);
            }
        }

        public static string EarlyClockIn {
            get {
                return ResourceManager.GetString("EarlyClockIn", resourceCulture);
            }
        }

        public static string EarlyClockOut {
            get {
                return ResourceManager.GetString("EarlyClockOut", resourceCulture);
            }
        }

        public static string Edit {
            get {
                return ResourceManager.GetString("Edit", resourceCulture);
            }
        }

        public static string EditContact {
            get {
                return ResourceManager.GetString("EditContact", resourceCulture);
            }
        }

        public static string EditCustomer {
            get {
                return ResourceManager.GetString("EditCustomer", resourceCulture);
            }
        }

        public static string EditCustomerDetails {
            get {
                return ResourceManager.GetString("EditCustomerDetails", resourceCulture);
            }
        }

        public static string EditedBy {
            get {
                return ResourceManager.GetString("EditedBy", resourceCulture);
            }
        }

        public static string EditJob {
            get {
                return ResourceManager.GetString("EditJob", resourceCulture);
            }
        }

        public static string EditLineItem {
            get {
                return ResourceManager.GetString("EditLineItem", resourceCulture);
            }
        }

        public static string EditNote {
            get {
                return ResourceManager.GetString("EditNote", resourceCulture);
            }
        }

        public static string EditQuote {
            get {
                return ResourceManager.GetString("EditQuote", resourceCulture);
            }
        }

        public static string EditReminder {
            get {
                return ResourceManager.GetString("EditReminder", resourceCulture);
            }
        }

        public static string EditSchedule {
            get {
                return ResourceManager.GetString("EditSchedule", resourceCulture);
            }
        }

        public static string EditTime {
            get {
                return ResourceManager.GetString("EditTime", resourceCulture);
            }
        }

        public static string Email {
            get {
                return ResourceManager.GetString("Email", resourceCulture);
            }
        }

        public static string EmailMeACopy {
            get {
                return ResourceManager.GetString("EmailMeACopy", resourceCulture);
            }
        }

        public static string EmailSettings {
            get {
                return ResourceManager.GetString("EmailSettings", resourceCulture);
            }
        }

        public static string EmailSettingsSavedSuccessfully {
            get {
                return ResourceManager.GetString("EmailSettingsSavedSuccessfully", resourceCulture);
            }
        }

        public static string EmployeeJobRestriction {
            get {
                return ResourceManager.GetString("EmployeeJobRestriction", resourceCulture);
            }
        }

        public static string EmployeeReminders {
            get {
                return ResourceManager.GetString("EmployeeReminders", resourceCulture);
            }
        }

        public static string Employees {
            get {
                return ResourceManager.GetString("Employees", resourceCulture);
            }
        }

        public static string Enabled {
            get {
                return ResourceManager.GetString("Enabled", resourceCulture);
            }
        }

        public static string EnableLocations {
            get {
                return ResourceManager.GetString("EnableLocations", resourceCulture);
            }
        }

        public static string End {
            get {
                return ResourceManager.GetString("End", resourceCulture);
            }
        }

        public static string EndBreak {
            get {
                return ResourceManager.GetString("EndBreak", resourceCulture);
            }
        }

        public static string EndBreakForTheSelectedCrew {
            get {
                return ResourceManager.GetString("EndBreakForTheSelectedCrew", resourceCulture);
            }
        }

        public static string EndCrewBreak {
            get {
                return ResourceManager.GetString("EndCrewBreak", resourceCulture);
            }
        }

        public static string EndedAFewHoursAgo {
            get {
                return ResourceManager.GetString("EndedAFewHoursAgo", resourceCulture);
            }
        }

        public static string EndedIntDaysAgo {
            get {
                return ResourceManager.GetString("EndedIntDaysAgo", resourceCulture);
            }
        }

        public static string EndedIntHourAgo {
            get {
                return ResourceManager.GetString("EndedIntHourAgo", resourceCulture);
            }
        }

        public static string EndedIntHoursAgo {
            get {
                return ResourceManager.GetString("EndedIntHoursAgo", resourceCulture);
            }
        }

        public static string EndedIntWeekAgo {
            get {
                return ResourceManager.GetString("EndedIntWeekAgo", resourceCulture);
            }
        }

        public static string EndedIntWeeksAgo {
            get {
                return ResourceManager.GetString("EndedIntWeeksAgo", resourceCulture);
            }
        }

        public static string EndedYesterday {
            get {
                return ResourceManager.GetString("EndedYesterday", resourceCulture);
            }
        }

        public static string EndingBreak {
            get {
                return ResourceManager.GetString("EndingBreak", resourceCulture);
            }
        }

        public static string EndJob {
            get {
                return ResourceManager.GetString("EndJob", resourceCulture);
            }
        }

        public static string EndsOn {
            get {
                return ResourceManager.GetString("EndsOn", resourceCulture);
            }
        }

        public static string EnterNotes {
            get {
                return ResourceManager.GetString("EnterNotes", resourceCulture);
            }
        }

        public static string EnterValidEmail {
            get {
                return ResourceManager.GetString("EnterValidEmail", resourceCulture);
            }
        }

        public static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }

        public static string EveryDay {
            get {
                return ResourceManager.GetString("EveryDay", resourceCulture);
            }
        }

        public static string Everyone {
            get {
                return ResourceManager.GetString("Everyone", resourceCulture);
            }
        }

        public static string Exit {
            get {
                return ResourceManager.GetString("Exit", resourceCulture);
            }
        }

        public static string F {
            get {
                return ResourceManager.GetString("F", resourceCulture);
            }
        }

        public static string FailedToAddJobPleaseTryAgain {
            get {
                return ResourceManager.GetString("FailedToAddJobPleaseTryAgain", resourceCulture);
            }
        }

        public static string FailedToAddTaskPleaseTryAgain {
            get {
                return ResourceManager.GetString("FailedToAddTaskPleaseTryAgain", resourceCulture);
            }
        }

        public static string FailedToGetGpsLocation {
            get {
                return ResourceManager.GetString("FailedToGetGpsLocation", resourceCulture);
            }
        }

        public static string Fax {
            get {
                return ResourceManager.GetString("Fax", resourceCulture);
            }
        }

        public static string FindAJobAndViewDetailsAttachmentsAndDirectionsOnTheJobCard {
            get {
                return ResourceManager.GetString("FindAJobAndViewDetailsAttachmentsAndDirectionsOnTheJobCard", resourceCulture);
            }
        }

        public static string FirstName {
            get {
                return ResourceManager.GetString("FirstName", resourceCulture);
            }
        }

        public static string Follow {
            get {
                return ResourceManager.GetString("Follow", resourceCulture);
            }
        }

        public static string Following {
            get {
                return ResourceManager.GetString("Following", resourceCulture);
            }
        }

        public static string ForgotYourPinContactYourEmployerOrCompanyAdminToRetrieveOrChangeYourPin {
            get {
                return ResourceManager.GetString("ForgotYourPinContactYourEmployerOrCompanyAdminToRetrieveOrChangeYourPin", resourceCulture);
            }
        }

        public static string ForReportingAndTimeSheetsTheStartAndEndTimesForEachTimeActivityWillBeRounded {
            get {
                return ResourceManager.GetString("ForReportingAndTimeSheetsTheStartAndEndTimesForEachTimeActivityWillBeRounded", resourceCulture);
            }
        }

        public static string ForSupportAndAssistanceFeelFreeToCallUsAtNumberOrEmailUsAString {
            get {
                return ResourceManager.GetString("ForSupportAndAssistanceFeelFreeToCallUsAtNumberOrEmailUsAString", resourceCulture);
            }
        }

        public static string Fri {
            get {
                return ResourceManager.GetString("Fri", resourceCulture);
            }
        }

        public static string Friday {
            get {
                return ResourceManager.GetString("Friday", resourceCulture);
            }
        }

        public static string From {
            get {
                return ResourceManager.GetString("From", resourceCulture);
            }
        }

        public static string FullDays {
            get {
                return ResourceManager.GetString("FullDays", resourceCulture);
            }
        }

        public static string FutureShiftsInSeries {
            get {
                return ResourceManager.GetString("FutureShiftsInSeries", resourceCulture);
            }
        }

        public static string Gb {
            get {
                return ResourceManager.GetString("Gb", resourceCulture);
            }
        }

        public static string GeneralInformation {
            get {
                return ResourceManager.GetString("GeneralInformation", resourceCulture);
            }
        }

        public static string Geofence {
            get {
                return ResourceManager.GetString("Geofence", resourceCulture);
            }
        }

        public static string GeofenceDetails {
            get {
                return ResourceManager.GetString("GeofenceDetails", resourceCulture);
            }
        }

        public static string GetDirections {
            get {
                return ResourceManager.GetString("GetDirections", resourceCulture);
            }
        }

        public static string GetLocationBasedRemindersAndShareYourLocationWhenOnTheClock {
            get {
                return ResourceManager.GetString("GetLocationBasedRemindersAndShareYourLocationWhenOnTheClock", resourceCulture);
            }
        }

        public static string GotIt {
            get {
                return ResourceManager.GetString("GotIt", resourceCulture);
            }
        }

        public static string GPSSignalTooWeak {
            get {
                return ResourceManager.GetString("GPSSignalTooWeak", resourceCulture);
            }
        }

        public static string GPSTrack {
            get {
                return ResourceManager.GetString("GPSTrack", resourceCulture);
            }
        }

        public static string GpsTrackIsBoolean {
            get {
                return ResourceManager.GetString("GpsTrackIsBoolean", resourceCulture);
            }
        }

        public static string GpsTrackLocations {
            get {
                return ResourceManager.GetString("GpsTrackLocations", resourceCulture);
            }
        }

        public static string HappeningNow {
            get {
                return ResourceManager.GetString("HappeningNow", resourceCulture);
            }
        }

        public static string HasReceivedMultipleLocationsFromThisJobsAddressPleaseMakeSureYouHaveTheDesiredLocationSelectedPriorToRequestingNavigationWeDontWantYouToGetLost {
            get {
                return ResourceManager.GetString("HasReceivedMultipleLocationsFromThisJobsAddressPleaseMakeSureYouHaveTheDesiredLocationSelectedPriorToRequestingNavigationWeDontWantYouToGetLost", resourceCulture);
            }
        }

        public static string HighAccuracy {
            get {
                return ResourceManager.GetString("HighAccuracy", resourceCulture);
            }
        }

        public static string Holiday {
            get {
                return ResourceManager.GetString("Holiday", resourceCulture);
            }
        }

        public static string Home {
            get {
                return ResourceManager.GetString("Home", resourceCulture);
            }
        }

        public static string Hour {
            get {
                return ResourceManager.GetString("Hour", resourceCulture);
            }
        }

        public static string Hours {
            get {
                return ResourceManager.GetString("Hours", resourceCulture);
            }
        }

        public static string HoursRemainingAfterRequestParenthesesParentheses {
            get {
                return ResourceManager.GetString("HoursRemainingAfterRequestParenthesesParentheses", resourceCulture);
            }
        }

        public static string HoursSelection {
            get {
                return ResourceManager.GetString("HoursSelection", resourceCulture);
            }
        }

        public static string HourSuffix {
            get {
                return ResourceManager.GetString("HourSuffix", resourceCulture);
            }
        }

        public static string HowDoIUseTheTimeClock {
            get {
                return ResourceManager.GetString("HowDoIUseTheTimeClock", resourceCulture);
            }
        }

        public static string HowIsMyLocationTracked {
            get {
                return ResourceManager.GetString("HowIsMyLocationTracked", resourceCulture);
            }
        }

        public static string Hr {
            get {
                return ResourceManager.GetString("Hr", resourceCulture);
            }
        }

        public static string Hrs {
            get {
                return ResourceManager.GetString("Hrs", resourceCulture);
            }
        }

        public static string Immediately {
            get {
                return ResourceManager.GetString("Immediately", resourceCulture);
            }
        }

        public static string Individual {
            get {
                return ResourceManager.GetString("Individual", resourceCulture);
            }
        }

        public static string IndividuallyAndImmediately {
            get {
                return ResourceManager.GetString("IndividuallyAndImmediately", resourceCulture);
            }
        }

        public static string InProgress {
            get {
                return ResourceManager.GetString("InProgress", resourceCulture);
            }
        }

        public static string IntAddedIntFile {
            get {
                return ResourceManager.GetString("IntAddedIntFile", resourceCulture);
            }
        }

        public static string IntAddedIntFiles {
            get {
                return ResourceManager.GetString("IntAddedIntFiles", resourceCulture);
            }
        }

        public static string IntAttachment {
            get {
                return ResourceManager.GetString("IntAttachment", resourceCulture);
            }
        }

        public static string intAttachments {
            get {
                return ResourceManager.GetString("intAttachments", resourceCulture);
            }
        }

        public static string InTheLastThreeDays {
            get {
                return ResourceManager.GetString("InTheLastThreeDays", resourceCulture);
            }
        }

        public static string InTheLastWeek {
            get {
                return ResourceManager.GetString("InTheLastWeek", resourceCulture);
            }
        }

        public static string IntOfInt {
            get {
                return ResourceManager.GetString("IntOfInt", resourceCulture);
            }
        }

        public static string IntOfIntLocations {
            get {
                return ResourceManager.GetString("IntOfIntLocations", resourceCulture);
            }
        }

        public static string IntOfTheEmployeesSelectedAreAlreadyClockedInAndWillBeSwitched {
            get {
                return ResourceManager.GetString("IntOfTheEmployeesSelectedAreAlreadyClockedInAndWillBeSwitched", resourceCulture);
            }
        }

        public static string IntPercentDiscount {
            get {
                return ResourceManager.GetString("IntPercentDiscount", resourceCulture);
            }
        }

        public static string IntSlashIntCharactersRemaining {
            get {
                return ResourceManager.GetString("IntSlashIntCharactersRemaining", resourceCulture);
            }
        }

        public static string InvalidDayThisTimeExtendsIntoTheNextDay {
            get {
                return ResourceManager.GetString("InvalidDayThisTimeExtendsIntoTheNextDay", resourceCulture);
            }
        }

        public static string InvalidEmailFormat {
            get {
                return ResourceManager.GetString("InvalidEmailFormat", resourceCulture);
            }
        }

        public static string InvalidPhoneNumber {
            get {
                return ResourceManager.GetString("InvalidPhoneNumber", resourceCulture);
            }
        }

        public static string Invoices {
            get {
                return ResourceManager.GetString("Invoices", resourceCulture);
            }
        }

        public static string Item {
            get {
                return ResourceManager.GetString("Item", resourceCulture);
            }
        }

        public static string Job {
            get {
                return ResourceManager.GetString("Job", resourceCulture);
            }
        }

        public static string JobAccessRequired {
            get {
                return ResourceManager.GetString("JobAccessRequired", resourceCulture);
            }
        }

        public static string JobAndTask {
            get {
                return ResourceManager.GetString("JobAndTask", resourceCulture);
            }
        }

        public static string JobDetails {
            get {
                return ResourceManager.GetString("JobDetails", resourceCulture);
            }
        }

        public static string JobNameMustNotBeMoreThan210Chararacters {
            get {
                return ResourceManager.GetString("JobNameMustNotBeMoreThan210Chararacters", resourceCulture);
            }
        }

        public static string JobNotFound {
            get {
                return ResourceManager.GetString("JobNotFound", resourceCulture);
            }
        }

        public static string Jobs {
            get {
                return ResourceManager.GetString("Jobs", resourceCulture);
            }
        }

        public static string JobSavedSuccessfully {
            get {
                return ResourceManager.GetString("JobSavedSuccessfully", resourceCulture);
            }
        }

        public static string JobTitleRole {
            get {
                return ResourceManager.GetString("JobTitleRole", resourceCulture);
            }
        }

        public static string Kb {
            get {
                return ResourceManager.GetString("Kb", resourceCulture);
            }
        }

        public static string KeepEditing {
            get {
                return ResourceManager.GetString("KeepEditing", resourceCulture);
            }
        }

        public static string KeepMeConnected {
            get {
                return ResourceManager.GetString("KeepMeConnected", resourceCulture);
            }
        }

        public static string KeepResponding {
            get {
                return ResourceManager.GetString("KeepResponding", resourceCulture);
            }
        }

        public static string KioskClock {
            get {
                return ResourceManager.GetString("KioskClock", resourceCulture);
            }
        }

        public static string KioskClockHelp {
            get {
                return ResourceManager.GetString("KioskClockHelp", resourceCulture);
            }
        }

        public static string KioskMode {
            get {
                return ResourceManager.GetString("KioskMode", resourceCulture);
            }
        }

        public static string Language {
            get {
                return ResourceManager.GetString("Language", resourceCulture);
            }
        }

        public static string LastName {
            get {
                return ResourceManager.GetString("LastName", resourceCulture);
            }
        }

        public static string LastSyncedDateTime {
            get {
                return ResourceManager.GetString("LastSyncedDateTime", resourceCulture);
            }
        }

        public static string LastSyncNotInCorrectDateFormat {
            get {
                return ResourceManager.GetString("LastSyncNotInCorrectDateFormat", resourceCulture);
            }
        }

        public static string LateClockIn {
            get {
                return ResourceManager.GetString("LateClockIn", resourceCulture);
            }
        }

        public static string LateClockOut {
            get {
                return ResourceManager.GetString("LateClockOut", resourceCulture);
            }
        }

        public static string LearnMore {
            get {
                return ResourceManager.GetString("LearnMore", resourceCulture);
            }
        }

        public static string LeaveACommentForThisJob {
            get {
                return ResourceManager.GetString("LeaveACommentForThisJob", resourceCulture);
            }
        }

        public static string LengthShouldBeLessThanIntCharacters {
            get {
                return ResourceManager.GetString("LengthShouldBeLessThanIntCharacters", resourceCulture);
            }
        }

        public static string LetsDoIt {
            get {
                return ResourceManager.GetString("LetsDoIt", resourceCulture);
            }
        }

        public static string LineItem {
            get {
                return ResourceManager.GetString("LineItem", resourceCulture);
            }
        }

        public static string LineItems {
            get {
                return ResourceManager.GetString("LineItems", resourceCulture);
            }
        }

        public static string ListSortingAndRecentItems {
            get {
                return ResourceManager.GetString("ListSortingAndRecentItems", resourceCulture);
            }
        }

        public static string LiveHelpHours {
            get {
                return ResourceManager.GetString("LiveHelpHours", resourceCulture);
            }
        }

        public static string LiveHelpHoursTimeZone {
            get {
                return ResourceManager.GetString("LiveHelpHoursTimeZone", resourceCulture);
            }
        }

        public static string LoadingAttachments {
            get {
                return ResourceManager.GetString("LoadingAttachments", resourceCulture);
            }
        }

        public static string LoadingAttachmentsDotDotDot {
            get {
                return ResourceManager.GetString("LoadingAttachmentsDotDotDot", resourceCulture);
            }
        }

        public static string LoadingComments {
            get {
                return ResourceManager.GetString("LoadingComments", resourceCulture);
            }
        }

        public static string LoadingContacts {
            get {
                return ResourceManager.GetString("LoadingContacts", resourceCulture);
            }
        }

        public static string LoadingCustomers {
            get {
                return ResourceManager.GetString("LoadingCustomers", resourceCulture);
            }
        }

        public static string LoadingDotDotDot {
            get {
                return ResourceManager.GetString("LoadingDotDotDot", resourceCulture);
            }
        }

        public static string LoadingEmployees {
            get {
                return ResourceManager.GetString("LoadingEmployees", resourceCulture);
            }
        }

        public static string LoadingInvoices {
            get {
                return ResourceManager.GetString("LoadingInvoices", resourceCulture);
            }
        }

        public static string LoadingJobDetails {
            get {
                return ResourceManager.GetString("LoadingJobDetails", resourceCulture);
            }
        }

        public static string LoadingJobs {
            get {
                return ResourceManager.GetString("LoadingJobs", resourceCulture);
            }
        }

        public static string LoadingJobsAndCustomers {
            get {
                return ResourceManager.GetString("LoadingJobsAndCustomers", resourceCulture);
            }
        }

        public static string LoadingLocationsDotDotDot {
            get {
                return ResourceManager.GetString("LoadingLocationsDotDotDot", resourceCulture);
            }
        }

        public static string LoadingQuotes {
            get {
                return ResourceManager.GetString("LoadingQuotes", resourceCulture);
            }
        }

        public static string LoadingRemindersPleaseWait {
            get {
                return ResourceManager.GetString("LoadingRemindersPleaseWait", resourceCulture);
            }
        }

        public static string LoadingTasks {
            get {
                return ResourceManager.GetString("LoadingTasks", resourceCulture);
            }
        }

        public static string LocationAccess {
            get {
                return ResourceManager.GetString("LocationAccess", resourceCulture);
            }
        }

        public static string LocationMissing {
            get {
                return ResourceManager.GetString("LocationMissing", resourceCulture);
            }
        }

        public static string LocationOff {
            get {
                return ResourceManager.GetString("LocationOff", resourceCulture);
            }
        }

        public static string LocationRequired {
            get {
                return ResourceManager.GetString("LocationRequired", resourceCulture);
            }
        }

        public static string Locations {
            get {
                return ResourceManager.GetString("Locations", resourceCulture);
            }
        }

        public static string LocationServiceRequirementIsBoolean {
            get {
                return ResourceManager.GetString("LocationServiceRequirementIsBoolean", resourceCulture);
            }
        }

        public static string LocationServicesMustBeEnabledPleaseEnableTheHighAccuracyModeInYourLocationSettings {
            get {
                return ResourceManager.GetString("LocationServicesMustBeEnabledPleaseEnableTheHighAccuracyModeInYourLocationSettings", resourceCulture);
            }
        }

        public static string LocationTamperingDetected {
            get {
                return ResourceManager.GetString("LocationTamperingDetected", resourceCulture);
            }
        }

        public static string LookingUpYourPolicyInformationDotDotDot {
            get {
                return ResourceManager.GetString("LookingUpYourPolicyInformationDotDotDot", resourceCulture);
            }
        }

        public static string LooksGood {
            get {
                return ResourceManager.GetString("LooksGood", resourceCulture);
            }
        }

        public static string LowAccuracy {
            get {
                return ResourceManager.GetString("LowAccuracy", resourceCulture);
            }
        }

        public static string M {
            get {
                return ResourceManager.GetString("M", resourceCulture);
            }
        }

        public static string ManagerResponse {
            get {
                return ResourceManager.GetString("ManagerResponse", resourceCulture);
            }
        }

        public static string Map {
            get {
                return ResourceManager.GetString("Map", resourceCulture);
            }
        }

        public static string Mb {
            get {
                return ResourceManager.GetString("Mb", resourceCulture);
            }
        }

        public static string MediumAccuracy {
            get {
                return ResourceManager.GetString("MediumAccuracy", resourceCulture);
            }
        }

        public static string MentionedInAComment {
            get {
                return ResourceManager.GetString("MentionedInAComment", resourceCulture);
            }
        }

        public static string Min {
            get {
                return ResourceManager.GetString("Min", resourceCulture);
            }
        }

        public static string Minute {
            get {
                return ResourceManager.GetString("Minute", resourceCulture);
            }
        }

        public static string Minutes {
            get {
                return ResourceManager.GetString("Minutes", resourceCulture);
            }
        }

        public static string MinuteSuffix {
            get {
                return ResourceManager.GetString("MinuteSuffix", resourceCulture);
            }
        }

        public static string MissingClockIn {
            get {
                return ResourceManager.GetString("MissingClockIn", resourceCulture);
            }
        }

        public static string MissingClockOut {
            get {
                return ResourceManager.GetString("MissingClockOut", resourceCulture);
            }
        }

        public static string MissingReponse {
            get {
                return ResourceManager.GetString("MissingReponse", resourceCulture);
            }
        }

        public static string Mobile {
            get {
                return ResourceManager.GetString("Mobile", resourceCulture);
            }
        }

        public static string Mon {
            get {
                return ResourceManager.GetString("Mon", resourceCulture);
            }
        }

        public static string Monday {
            get {
                return ResourceManager.GetString("Monday", resourceCulture);
            }
        }

        public static string Monthly {
            get {
                return ResourceManager.GetString("Monthly", resourceCulture);
            }
        }

        public static string MonTueWedThuFri {
            get {
                return ResourceManager.GetString("MonTueWedThuFri", resourceCulture);
            }
        }

        public static string MultipleLocationsReceived {
            get {
                return ResourceManager.GetString("MultipleLocationsReceived", resourceCulture);
            }
        }

        public static string MustSelectionOneSendOption {
            get {
                return ResourceManager.GetString("MustSelectionOneSendOption", resourceCulture);
            }
        }

        public static string NA {
            get {
                return ResourceManager.GetString("NA", resourceCulture);
            }
        }

        public static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }

        public static string NameAscending {
            get {
                return ResourceManager.GetString("NameAscending", resourceCulture);
            }
        }

        public static string NameDescending {
            get {
                return ResourceManager.GetString("NameDescending", resourceCulture);
            }
        }

        public static string NearbyJobs {
            get {
                return ResourceManager.GetString("NearbyJobs", resourceCulture);
            }
        }

        public static string NearbyJobSelection {
            get {
                return ResourceManager.GetString("NearbyJobSelection", resourceCulture);
            }
        }

        public static string NeedsPermissionToAccessYourCameraInOrderToTakeAPicture {
            get {
                return ResourceManager.GetString("NeedsPermissionToAccessYourCameraInOrderToTakeAPicture", resourceCulture);
            }
        }

        public static string NeedsPermissionToReadYourFilesToOpenGalleryToUploadAsAnAttachment {
            get {
                return ResourceManager.GetString("NeedsPermissionToReadYourFilesToOpenGalleryToUploadAsAnAttachment", resourceCulture);
            }
        }

        public static string NeedsPermissionToReadYourFilesToSelectOneToUploadAsAnAttachment {
            get {
                return ResourceManager.GetString("NeedsPermissionToReadYourFilesToSelectOneToUploadAsAnAttachment", resourceCulture);
            }
        }

        public static string NeedsPermissionToSaveThePictureToYourDevice {
            get {
                return ResourceManager.GetString("NeedsPermissionToSaveThePictureToYourDevice", resourceCulture);
            }
        }

        public static string NeedsToKnowYourLocation {
            get {
                return ResourceManager.GetString("NeedsToKnowYourLocation", resourceCulture);
            }
        }

        public static string NeedSync {
            get {
                return ResourceManager.GetString("NeedSync", resourceCulture);
            }
        }

        public static string NeedsYourPermissionForStorageAccessToViewAttachments {
            get {
                return ResourceManager.GetString("NeedsYourPermissionForStorageAccessToViewAttachments", resourceCulture);
            }
        }

        public static string NetworkConnectionRequired {
            get {
                return ResourceManager.GetString("NetworkConnectionRequired", resourceCulture);
            }
        }

        public static string NetworkIsNotAvailable {
            get {
                return ResourceManager.GetString("NetworkIsNotAvailable", resourceCulture);
            }
        }

        public static string Never {
            get {
                return ResourceManager.GetString("Never", resourceCulture);
            }
        }

        public static string Nevermind {
            get {
                return ResourceManager.GetString("Nevermind", resourceCulture);
            }
        }

        public static string NewCustomer {
            get {
                return ResourceManager.GetString("NewCustomer", resourceCulture);
            }
        }

        public static string NewJob {
            get {
                return ResourceManager.GetString("NewJob", resourceCulture);
            }
        }

        public static string NewTask {
            get {
                return ResourceManager.GetString("NewTask", resourceCulture);
            }
        }

        public static string Next {
            get {
                return ResourceManager.GetString("Next", resourceCulture);
            }
        }

        public static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }

        public static string NoAddressAvailable {
            get {
                return ResourceManager.GetString("NoAddressAvailable", resourceCulture);
            }
        }

        public static string NoAttachments {
            get {
                return ResourceManager.GetString("NoAttachments", resourceCulture);
            }
        }

        public static string NoAttachmentsAvailable {
            get {
                return ResourceManager.GetString("NoAttachmentsAvailable", resourceCulture);
            }
        }

        public static string NoCancel {
            get {
                return ResourceManager.GetString("NoCancel", resourceCulture);
            }
        }

        public static string NoConnectionAvailable {
            get {
                return ResourceManager.GetString("NoConnectionAvailable", resourceCulture);
            }
        }

        public static string NoContacts {
            get {
                return ResourceManager.GetString("NoContacts", resourceCulture);
            }
        }

        public static string NoContinueProgress {
            get {
                return ResourceManager.GetString("NoContinueProgress", resourceCulture);
            }
        }

        public static string NoCrewSelected {
            get {
                return ResourceManager.GetString("NoCrewSelected", resourceCulture);
            }
        }

        public static string NoEmployeesSelected {
            get {
                return ResourceManager.GetString("NoEmployeesSelected", resourceCulture);
            }
        }

        public static string NoJobAddressAvailable {
            get {
                return ResourceManager.GetString("NoJobAddressAvailable", resourceCulture);
            }
        }

        public static string NoJobs {
            get {
                return ResourceManager.GetString("NoJobs", resourceCulture);
            }
        }

        public static string NoLocationsAvailable {
            get {
                return ResourceManager.GetString("NoLocationsAvailable", resourceCulture);
            }
        }

        public static string NoLocationsFound {
            get {
                return ResourceManager.GetString("NoLocationsFound", resourceCulture);
            }
        }

        public static string NoMatchingCustomers {
            get {
                return ResourceManager.GetString("NoMatchingCustomers", resourceCulture);
            }
        }

        public static string NoMatchingEmployees {
            get {
                return ResourceManager.GetString("NoMatchingEmployees", resourceCulture);
            }
        }

        public static string NoMatchingInvoices {
            get {
                return ResourceManager.GetString("NoMatchingInvoices", resourceCulture);
            }
        }

        public static string NoMatchingJobs {
            get {
                return ResourceManager.GetString("NoMatchingJobs", resourceCulture);
            }
        }

        public static string NoMatchingJobsOrCustomers {
            get {
                return ResourceManager.GetString("NoMatchingJobsOrCustomers", resourceCulture);
            }
        }

        public static string NoMatchingQuotes {
            get {
                return ResourceManager.GetString("NoMatchingQuotes", resourceCulture);
            }
        }

        public static string NoMatchingTasks {
            get {
                return ResourceManager.GetString("NoMatchingTasks", resourceCulture);
            }
        }

        public static string None {
            get {
                return ResourceManager.GetString("None", resourceCulture);
            }
        }

        public static string NoneOfTheEmployeesSelectedAreClockedIn {
            get {
                return ResourceManager.GetString("NoneOfTheEmployeesSelectedAreClockedIn", resourceCulture);
            }
        }

        public static string NoNetwork {
            get {
                return ResourceManager.GetString("NoNetwork", resourceCulture);
            }
        }

        public static string NoNetworkAvailable {
            get {
                return ResourceManager.GetString("NoNetworkAvailable", resourceCulture);
            }
        }

        public static string NoNetworkAvailablePleaseTryAgainLater {
            get {
                return ResourceManager.GetString("NoNetworkAvailablePleaseTryAgainLater", resourceCulture);
            }
        }

        public static string NoNetworkConnection {
            get {
                return ResourceManager.GetString("NoNetworkConnection", resourceCulture);
            }
        }

        public static string NoPrimaryContactFoundSoDefaultingValues {
            get {
                return ResourceManager.GetString("NoPrimaryContactFoundSoDefaultingValues", resourceCulture);
            }
        }

        public static string NoQuotes {
            get {
                return ResourceManager.GetString("NoQuotes", resourceCulture);
            }
        }

        public static string NoRequestsFound {
            get {
                return ResourceManager.GetString("NoRequestsFound", resourceCulture);
            }
        }

        public static string NoScheduleItemsForThisWeek {
            get {
                return ResourceManager.GetString("NoScheduleItemsForThisWeek", resourceCulture);
            }
        }

        public static string NoStagesExistYet {
            get {
                return ResourceManager.GetString("NoStagesExistYet", resourceCulture);
            }
        }

        public static string NotAccepted {
            get {
                return ResourceManager.GetString("NotAccepted", resourceCulture);
            }
        }

        public static string NoTasksAvilableToClockInOrSwitchTo {
            get {
                return ResourceManager.GetString("NoTasksAvilableToClockInOrSwitchTo", resourceCulture);
            }
        }

        public static string Notes {
            get {
                return ResourceManager.GetString("Notes", resourceCulture);
            }
        }

        public static string NotesAndAttachments {
            get {
                return ResourceManager.GetString("NotesAndAttachments", resourceCulture);
            }
        }

        public static string Notifications {
            get {
                return ResourceManager.GetString("Notifications", resourceCulture);
            }
        }

        public static string NotificationsSent {
            get {
                return ResourceManager.GetString("NotificationsSent", resourceCulture);
            }
        }

        public static string NotifyAllEmployeesWithSchedulesThatHaveBeenUpdated {
            get {
                return ResourceManager.GetString("NotifyAllEmployeesWithSchedulesThatHaveBeenUpdated", resourceCulture);
            }
        }

        public static string NotifyEmployees {
            get {
                return ResourceManager.GetString("NotifyEmployees", resourceCulture);
            }
        }

        public static string NoTimeForThisWeek {
            get {
                return ResourceManager.GetString("NoTimeForThisWeek", resourceCulture);
            }
        }

        public static string NotMentioned {
            get {
                return ResourceManager.GetString("NotMentioned", resourceCulture);
            }
        }

        public static string NotPermitted {
            get {
                return ResourceManager.GetString("NotPermitted", resourceCulture);
            }
        }

        public static string NotSupported {
            get {
                return ResourceManager.GetString("NotSupported", resourceCulture);
            }
        }

        public static string NoUnsyncedActivities {
            get {
                return ResourceManager.GetString("NoUnsyncedActivities", resourceCulture);
            }
        }

        public static string NoValueFound {
            get {
                return ResourceManager.GetString("NoValueFound", resourceCulture);
            }
        }

        public static string Number {
            get {
                return ResourceManager.GetString("Number", resourceCulture);
            }
        }

        public static string NumberCodeAscending {
            get {
                return ResourceManager.GetString("NumberCodeAscending", resourceCulture);
            }
        }

        public static string NumberCodeDescending {
            get {
                return ResourceManager.GetString("NumberCodeDescending", resourceCulture);
            }
        }

        public static string ObtainingGpsLocation {
            get {
                return ResourceManager.GetString("ObtainingGpsLocation", resourceCulture);
            }
        }

        public static string Off {
            get {
                return ResourceManager.GetString("Off", resourceCulture);
            }
        }

        public static string OfflineCommentNotVisibleToOtherPeople {
            get {
                return ResourceManager.GetString("OfflineCommentNotVisibleToOtherPeople", resourceCulture);
            }
        }

        public static string Ok {
            get {
                return ResourceManager.GetString("Ok", resourceCulture);
            }
        }

        public static string On {
            get {
                return ResourceManager.GetString("On", resourceCulture);
            }
        }

        public static string OnBreak {
            get {
                return ResourceManager.GetString("OnBreak", resourceCulture);
            }
        }

        public static string OnlyFutureShiftsInTheSeriesWillBeUpdated {
            get {
                return ResourceManager.GetString("OnlyFutureShiftsInTheSeriesWillBeUpdated", resourceCulture);
            }
        }

        public static string OnlyOneMediaOperationCanBeActiveAtATime {
            get {
                return ResourceManager.GetString("OnlyOneMediaOperationCanBeActiveAtATime", resourceCulture);
            }
        }

        public static string OnlySendReminderWhenIm {
            get {
                return ResourceManager.GetString("OnlySendReminderWhenIm", resourceCulture);
            }
        }

        public static string OnlyThisInstance {
            get {
                return ResourceManager.GetString("OnlyThisInstance", resourceCulture);
            }
        }

        public static string OnlyThisShift {
            get {
                return ResourceManager.GetString("OnlyThisShift", resourceCulture);
            }
        }

        public static string OnlyWhenImString {
            get {
                return ResourceManager.GetString("OnlyWhenImString", resourceCulture);
            }
        }

        public static string OnTheClock {
            get {
                return ResourceManager.GetString("OnTheClock", resourceCulture);
            }
        }

        public static string OpenGallery {
            get {
                return ResourceManager.GetString("OpenGallery", resourceCulture);
            }
        }

        public static string OpeningDotDotDot {
            get {
                return ResourceManager.GetString("OpeningDotDotDot", resourceCulture);
            }
        }

        public static string Options {
            get {
                return ResourceManager.GetString("Options", resourceCulture);
            }
        }

        public static string Or {
            get {
                return ResourceManager.GetString("Or", resourceCulture);
            }
        }

        public static string Ot {
            get {
                return ResourceManager.GetString("Ot", resourceCulture);
            }
        }

        public static string Other {
            get {
                return ResourceManager.GetString("Other", resourceCulture);
            }
        }

        public static string OtherItems {
            get {
                return ResourceManager.GetString("OtherItems", resourceCulture);
            }
        }

        public static string OtherShiftsInTheSeriesWillRemain {
            get {
                return ResourceManager.GetString("OtherShiftsInTheSeriesWillRemain", resourceCulture);
            }
        }

        public static string OtherShiftsInTheSeriesWillRemainUnchanged {
            get {
                return ResourceManager.GetString("OtherShiftsInTheSeriesWillRemainUnchanged", resourceCulture);
            }
        }

        public static string OutOfBoundsGeofence {
            get {
                return ResourceManager.GetString("OutOfBoundsGeofence", resourceCulture);
            }
        }

        public static string OverlappingTime {
            get {
                return ResourceManager.GetString("OverlappingTime", resourceCulture);
            }
        }

        public static string Paid {
            get {
                return ResourceManager.GetString("Paid", resourceCulture);
            }
        }

        public static string PartialDays {
            get {
                return ResourceManager.GetString("PartialDays", resourceCulture);
            }
        }

        public static string PastDue {
            get {
                return ResourceManager.GetString("PastDue", resourceCulture);
            }
        }

        public static string PauseToStopTheClockAndPlayToResumeYourShift {
            get {
                return ResourceManager.GetString("PauseToStopTheClockAndPlayToResumeYourShift", resourceCulture);
            }
        }

        public static string Pending {
            get {
                return ResourceManager.GetString("Pending", resourceCulture);
            }
        }

        public static string PendingRequests {
            get {
                return ResourceManager.GetString("PendingRequests", resourceCulture);
            }
        }

        public static string PermissionDenied {
            get {
                return ResourceManager.GetString("PermissionDenied", resourceCulture);
            }
        }

        public static string PermissionDetails {
            get {
                return ResourceManager.GetString("PermissionDetails", resourceCulture);
            }
        }

        public static string PermissionLocation {
            get {
                return ResourceManager.GetString("PermissionLocation", resourceCulture);
            }
        }

        public static string PerssionToCamera {
            get {
                return ResourceManager.GetString("PerssionToCamera", resourceCulture);
            }
        }

        public static string Phone {
            get {
                return ResourceManager.GetString("Phone", resourceCulture);
            }
        }

        public static string PhoneNumberOfTypeMobileNotFound {
            get {
                return ResourceManager.GetString("PhoneNumberOfTypeMobileNotFound", resourceCulture);
            }
        }

        public static string PleaseAddCustomerBeforeSavingQuote {
            get {
                return ResourceManager.GetString("PleaseAddCustomerBeforeSavingQuote", resourceCulture);
            }
        }

        public static string PleaseFillOutTheFollowingInformationToSendYourRequest {
            get {
                return ResourceManager.GetString("PleaseFillOutTheFollowingInformationToSendYourRequest", resourceCulture);
            }
        }

        public static string PleaseProvideALastSyncDateQuery {
            get {
                return ResourceManager.GetString("PleaseProvideALastSyncDateQuery", resourceCulture);
            }
        }

        public static string PleaseProvideATitleForTheReminder {
            get {
                return ResourceManager.GetString("PleaseProvideATitleForTheReminder", resourceCulture);
            }
        }

        public static string PleaseSelectAJob {
            get {
                return ResourceManager.GetString("PleaseSelectAJob", resourceCulture);
            }
        }

        public static string PleaseSelectAJobAndTask {
            get {
                return ResourceManager.GetString("PleaseSelectAJobAndTask", resourceCulture);
            }
        }

        public static string PleaseSelectAnEmployee {
            get {
                return ResourceManager.GetString("PleaseSelectAnEmployee", resourceCulture);
            }
        }

        public static string PleaseSelectATask {
            get {
                return ResourceManager.GetString("PleaseSelectATask", resourceCulture);
            }
        }

        public static string PleaseSelectAtLeastOneDay {
            get {
                return ResourceManager.GetString("PleaseSelectAtLeastOneDay", resourceCulture);
            }
        }

        public static string PleaseSelectAtLeastOneOption {
            get {
                return ResourceManager.GetString("PleaseSelectAtLeastOneOption", resourceCulture);
            }
        }

        public static string PleaseWait {
            get {
                return ResourceManager.GetString("PleaseWait", resourceCulture);
            }
        }

        public static string Pm {
            get {
                return ResourceManager.GetString("Pm", resourceCulture);
            }
        }

        public static string PostalCode {
            get {
                return ResourceManager.GetString("PostalCode", resourceCulture);
            }
        }

        public static string PressBackAgainToExitApp {
            get {
                return ResourceManager.GetString("PressBackAgainToExitApp", resourceCulture);
            }
        }

        public static string Prev {
            get {
                return ResourceManager.GetString("Prev", resourceCulture);
            }
        }

        public static string PrimaryContact {
            get {
                return ResourceManager.GetString("PrimaryContact", resourceCulture);
            }
        }

        public static string ProvideYourAnswersInOrderToClockOut {
            get {
                return ResourceManager.GetString("ProvideYourAnswersInOrderToClockOut", resourceCulture);
            }
        }

        public static string PushNotificationParenthesesMobileParentheses {
            get {
                return ResourceManager.GetString("PushNotificationParenthesesMobileParentheses", resourceCulture);
            }
        }

        public static string Qty {
            get {
                return ResourceManager.GetString("Qty", resourceCulture);
            }
        }

        public static string Quantity {
            get {
                return ResourceManager.GetString("Quantity", resourceCulture);
            }
        }

        public static string QuestionsOrConcerns {
            get {
                return ResourceManager.GetString("QuestionsOrConcerns", resourceCulture);
            }
        }

        public static string QuoteAdd {
            get {
                return ResourceManager.GetString("QuoteAdd", resourceCulture);
            }
        }

        public static string QuoteDetails {
            get {
                return ResourceManager.GetString("QuoteDetails", resourceCulture);
            }
        }

        public static string QuoteFor {
            get {
                return ResourceManager.GetString("QuoteFor", resourceCulture);
            }
        }

        public static string QuoteId {
            get {
                return ResourceManager.GetString("QuoteId", resourceCulture);
            }
        }

        public static string QuoteLineItemQuantityCannotBeZeroError {
            get {
                return ResourceManager.GetString("QuoteLineItemQuantityCannotBeZeroError", resourceCulture);
            }
        }

        public static string QuoteLineItemQuantityError {
            get {
                return ResourceManager.GetString("QuoteLineItemQuantityError", resourceCulture);
            }
        }

        public static string QuoteLineItemRateError {
            get {
                return ResourceManager.GetString("QuoteLineItemRateError", resourceCulture);
            }
        }

        public static string QuoteLineItemTotalError {
            get {
                return ResourceManager.GetString("QuoteLineItemTotalError", resourceCulture);
            }
        }

        public static string QuoteLineItemTotalErrorMessage {
            get {
                return ResourceManager.GetString("QuoteLineItemTotalErrorMessage", resourceCulture);
            }
        }

        public static string Quotes {
            get {
                return ResourceManager.GetString("Quotes", resourceCulture);
            }
        }

        public static string QuotesWithTaxesOrADiscountCannotBeEditedFromTheMobileAppPleaseEditThisQuoteFromTheWeb {
            get {
                return ResourceManager.GetString("QuotesWithTaxesOrADiscountCannotBeEditedFromTheMobileAppPleaseEditThisQuoteFromTheWeb", resourceCulture);
            }
        }

        public static string QuoteTotal {
            get {
                return ResourceManager.GetString("QuoteTotal", resourceCulture);
            }
        }

        public static string Rate {
            get {
                return ResourceManager.GetString("Rate", resourceCulture);
            }
        }

        public static string ReachOutToOurSupportTeam {
            get {
                return ResourceManager.GetString("ReachOutToOurSupportTeam", resourceCulture);
            }
        }

        public static string RebootDetected {
            get {
                return ResourceManager.GetString("RebootDetected", resourceCulture);
            }
        }

        public static string ReceiveEmailsForAllCommentsWherePeopleMentionYou {
            get {
                return ResourceManager.GetString("ReceiveEmailsForAllCommentsWherePeopleMentionYou", resourceCulture);
            }
        }

        public static string ReceiveEmailsForCommentsLeftOnJobsYouFollow {
            get {
                return ResourceManager.GetString("ReceiveEmailsForCommentsLeftOnJobsYouFollow", resourceCulture);
            }
        }

        public static string RecentlyUsed {
            get {
                return ResourceManager.GetString("RecentlyUsed", resourceCulture);
            }
        }

        public static string RecentlyViewedCustomers {
            get {
                return ResourceManager.GetString("RecentlyViewedCustomers", resourceCulture);
            }
        }

        public static string RecentlyViewedJobs {
            get {
                return ResourceManager.GetString("RecentlyViewedJobs", resourceCulture);
            }
        }

        public static string Refresh {
            get {
                return ResourceManager.GetString("Refresh", resourceCulture);
            }
        }

        public static string Reg {
            get {
                return ResourceManager.GetString("Reg", resourceCulture);
            }
        }

        public static string Relationship {
            get {
                return ResourceManager.GetString("Relationship", resourceCulture);
            }
        }

        public static string ReminderNeedsATitle {
            get {
                return ResourceManager.GetString("ReminderNeedsATitle", resourceCulture);
            }
        }

        public static string Reminders {
            get {
                return ResourceManager.GetString("Reminders", resourceCulture);
            }
        }

        public static string RemindersHelpKeepYouOnTime {
            get {
                return ResourceManager.GetString("RemindersHelpKeepYouOnTime", resourceCulture);
            }
        }

        public static string RemindersNotSetTapPlusToAddANewReminder {
            get {
                return ResourceManager.GetString("RemindersNotSetTapPlusToAddANewReminder", resourceCulture);
            }
        }

        public static string RemindMeAfter {
            get {
                return ResourceManager.GetString("RemindMeAfter", resourceCulture);
            }
        }

        public static string RemindMeStringAfterString {
            get {
                return ResourceManager.GetString("RemindMeStringAfterString", resourceCulture);
            }
        }

        public static string RemoveLineItem {
            get {
                return ResourceManager.GetString("RemoveLineItem", resourceCulture);
            }
        }

        public static string Repeat {
            get {
                return ResourceManager.GetString("Repeat", resourceCulture);
            }
        }

        public static string RepeatCycle {
            get {
                return ResourceManager.GetString("RepeatCycle", resourceCulture);
            }
        }

        public static string RepeatCycleForPositionStringInvalid {
            get {
                return ResourceManager.GetString("RepeatCycleForPositionStringInvalid", resourceCulture);
            }
        }

        public static string RepeatCycles {
            get {
                return ResourceManager.GetString("RepeatCycles", resourceCulture);
            }
        }

        public static string RepeatDays {
            get {
                return ResourceManager.GetString("RepeatDays", resourceCulture);
            }
        }

        public static string RepeatInterval {
            get {
                return ResourceManager.GetString("RepeatInterval", resourceCulture);
            }
        }

        public static string RepeatsOn {
            get {
                return ResourceManager.GetString("RepeatsOn", resourceCulture);
            }
        }

        public static string RequestedChanges {
            get {
                return ResourceManager.GetString("RequestedChanges", resourceCulture);
            }
        }

        public static string RequestForBracketBracket {
            get {
                return ResourceManager.GetString("RequestForBracketBracket", resourceCulture);
            }
        }

        public static string ResetToDefaults {
            get {
                return ResourceManager.GetString("ResetToDefaults", resourceCulture);
            }
        }

        public static string RestoreDefaults {
            get {
                return ResourceManager.GetString("RestoreDefaults", resourceCulture);
            }
        }

        public static string RetrievingJobInformationPleaseWait {
            get {
                return ResourceManager.GetString("RetrievingJobInformationPleaseWait", resourceCulture);
            }
        }

        public static string Retry {
            get {
                return ResourceManager.GetString("Retry", resourceCulture);
            }
        }

        public static string Sa {
            get {
                return ResourceManager.GetString("Sa", resourceCulture);
            }
        }

        public static string Sat {
            get {
                return ResourceManager.GetString("Sat", resourceCulture);
            }
        }

        public static string Saturday {
            get {
                return ResourceManager.GetString("Saturday", resourceCulture);
            }
        }

        public static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }

        public static string SavingCustomer {
            get {
                return ResourceManager.GetString("SavingCustomer", resourceCulture);
            }
        }

        public static string SavingDotDotDot {
            get {
                return ResourceManager.GetString("SavingDotDotDot", resourceCulture);
            }
        }

        public static string SavingJob {
            get {
                return ResourceManager.GetString("SavingJob", resourceCulture);
            }
        }

        public static string SavingQuote {
            get {
                return ResourceManager.GetString("SavingQuote", resourceCulture);
            }
        }

        public static string SavingSettingsDotDotDot {
            get {
                return ResourceManager.GetString("SavingSettingsDotDotDot", resourceCulture);
            }
        }

        public static string SavingTask {
            get {
                return ResourceManager.GetString("SavingTask", resourceCulture);
            }
        }

        public static string Schedule {
            get {
                return ResourceManager.GetString("Schedule", resourceCulture);
            }
        }

        public static string ScheduleDeleted {
            get {
                return ResourceManager.GetString("ScheduleDeleted", resourceCulture);
            }
        }

        public static string ScheduleDetails {
            get {
                return ResourceManager.GetString("ScheduleDetails", resourceCulture);
            }
        }

        public static string ScheduleSaved {
            get {
                return ResourceManager.GetString("ScheduleSaved", resourceCulture);
            }
        }

        public static string SearchAttachments {
            get {
                return ResourceManager.GetString("SearchAttachments", resourceCulture);
            }
        }

        public static string SearchContacts {
            get {
                return ResourceManager.GetString("SearchContacts", resourceCulture);
            }
        }

        public static string SearchEmployees {
            get {
                return ResourceManager.GetString("SearchEmployees", resourceCulture);
            }
        }

        public static string SearchForJobsOrCustomers {
            get {
                return ResourceManager.GetString("SearchForJobsOrCustomers", resourceCulture);
            }
        }

        public static string SearchJobs {
            get {
                return ResourceManager.GetString("SearchJobs", resourceCulture);
            }
        }

        public static string SearchJobsDotDotDot {
            get {
                return ResourceManager.GetString("SearchJobsDotDotDot", resourceCulture);
            }
        }

        public static string SearchQuotes {
            get {
                return ResourceManager.GetString("SearchQuotes", resourceCulture);
            }
        }

        public static string SearchTasksDotDotDot {
            get {
                return ResourceManager.GetString("SearchTasksDotDotDot", resourceCulture);
            }
        }

        public static string SelectAction {
            get {
                return ResourceManager.GetString("SelectAction", resourceCulture);
            }
        }

        public static string SelectAFile {
            get {
                return ResourceManager.GetString("SelectAFile", resourceCulture);
            }
        }

        public static string SelectAJob {
            get {
                return ResourceManager.GetString("SelectAJob", resourceCulture);
            }
        }

        public static string SelectAll {
            get {
                return ResourceManager.GetString("SelectAll", resourceCulture);
            }
        }

        public static string SelectAppToViewAttachment {
            get {
                return ResourceManager.GetString("SelectAppToViewAttachment", resourceCulture);
            }
        }

        public static string SelectAStatus {
            get {
                return ResourceManager.GetString("SelectAStatus", resourceCulture);
            }
        }

        public static string SelectATask {
            get {
                return ResourceManager.GetString("SelectATask", resourceCulture);
            }
        }

        public static string SelectCrew {
            get {
                return ResourceManager.GetString("SelectCrew", resourceCulture);
            }
        }

        public static string SelectDays {
            get {
                return ResourceManager.GetString("SelectDays", resourceCulture);
            }
        }

        public static string SelectDuration {
            get {
                return ResourceManager.GetString("SelectDuration", resourceCulture);
            }
        }

        public static string SelectedEmployee {
            get {
                return ResourceManager.GetString("SelectedEmployee", resourceCulture);
            }
        }

        public static string SelectedEmployees {
            get {
                return ResourceManager.GetString("SelectedEmployees", resourceCulture);
            }
        }

        public static string SelectedTask {
            get {
                return ResourceManager.GetString("SelectedTask", resourceCulture);
            }
        }

        public static string SelectEmployee {
            get {
                return ResourceManager.GetString("SelectEmployee", resourceCulture);
            }
        }

        public static string SelectEmployees {
            get {
                return ResourceManager.GetString("SelectEmployees", resourceCulture);
            }
        }

        public static string SelectHours {
            get {
                return ResourceManager.GetString("SelectHours", resourceCulture);
            }
        }

        public static string SelectingFullDaysWillSetEightHoursForEachDayYouWishToTakeOffSelectingPartialDaysWillAllowYouToSelectHowManyHoursYouWishToTakeOffPerDay {
            get {
                return ResourceManager.GetString("SelectingFullDaysWillSetEightHoursForEachDayYouWishToTakeOffSelectingPartialDaysWillAllowYouToSelectHowManyHoursYouWishToTakeOffPerDay", resourceCulture);
            }
        }

        public static string SelectRepeatType {
            get {
                return ResourceManager.GetString("SelectRepeatType", resourceCulture);
            }
        }

        public static string SelectWhichAppYoudLikeToUse {
            get {
                return ResourceManager.GetString("SelectWhichAppYoudLikeToUse", resourceCulture);
            }
        }

        public static string Send {
            get {
                return ResourceManager.GetString("Send", resourceCulture);
            }
        }

        public static string SendEmail {
            get {
                return ResourceManager.GetString("SendEmail", resourceCulture);
            }
        }

        public static string SendingQuoteDotDotDot {
            get {
                return ResourceManager.GetString("SendingQuoteDotDotDot", resourceCulture);
            }
        }

        public static string SendNotifications {
            get {
                return ResourceManager.GetString("SendNotifications", resourceCulture);
            }
        }

        public static string SendQuote {
            get {
                return ResourceManager.GetString("SendQuote", resourceCulture);
            }
        }

        public static string SendReminder {
            get {
                return ResourceManager.GetString("SendReminder", resourceCulture);
            }
        }

        public static string Settings {
            get {
                return ResourceManager.GetString("Settings", resourceCulture);
            }
        }

        public static string SettingsIndexViewDriverGPSTrackInfo {
            get {
                return ResourceManager.GetString("SettingsIndexViewDriverGPSTrackInfo", resourceCulture);
            }
        }

        public static string SettingsIndexViewDriverRequireLocationInfo {
            get {
                return ResourceManager.GetString("SettingsIndexViewDriverRequireLocationInfo", resourceCulture);
            }
        }

        public static string SettingsIndexViewDriverSendFeedback {
            get {
                return ResourceManager.GetString("SettingsIndexViewDriverSendFeedback", resourceCulture);
            }
        }

        public static string SettingsIndexViewEmailSettingsSubtitle {
            get {
                return ResourceManager.GetString("SettingsIndexViewEmailSettingsSubtitle", resourceCulture);
            }
        }

        public static string SettingsIndexViewEmployeeRemindersSubtitle {
            get {
                return ResourceManager.GetString("SettingsIndexViewEmployeeRemindersSubtitle", resourceCulture);
            }
        }

        public static string SettingsIndexViewLocationSignOut {
            get {
                return ResourceManager.GetString("SettingsIndexViewLocationSignOut", resourceCulture);
            }
        }

        public static string SettingsIndexViewRequireLocationServicesForClockInTitle {
            get {
                return ResourceManager.GetString("SettingsIndexViewRequireLocationServicesForClockInTitle", resourceCulture);
            }
        }

        public static string SettingsIndexViewTimeRoundingNearestFifteen {
            get {
                return ResourceManager.GetString("SettingsIndexViewTimeRoundingNearestFifteen", resourceCulture);
            }
        }

        public static string SettingsIndexViewTimeRoundingNearestFive {
            get {
                return ResourceManager.GetString("SettingsIndexViewTimeRoundingNearestFive", resourceCulture);
            }
        }

        public static string SetToInsertAStringBreakWhenWorkDayExceedsString {
            get {
                return ResourceManager.GetString("SetToInsertAStringBreakWhenWorkDayExceedsString", resourceCulture);
            }
        }

        public static string ShareLocation {
            get {
                return ResourceManager.GetString("ShareLocation", resourceCulture);
            }
        }

        public static string ShareLocationWithYourTeamWhileYoureOnTheClock {
            get {
                return ResourceManager.GetString("ShareLocationWithYourTeamWhileYoureOnTheClock", resourceCulture);
            }
        }

        public static string SharePreciseLocation {
            get {
                return ResourceManager.GetString("SharePreciseLocation", resourceCulture);
            }
        }

        public static string Skip {
            get {
                return ResourceManager.GetString("Skip", resourceCulture);
            }
        }

        public static string SomeOfTheEmployeesSelectedAreAlreadyOnBreakAndWillNotBeAaffected {
            get {
                return ResourceManager.GetString("SomeOfTheEmployeesSelectedAreAlreadyOnBreakAndWillNotBeAaffected", resourceCulture);
            }
        }

        public static string SomeOfTheEmployeesSelectedAreNotClockedIn {
            get {
                return ResourceManager.GetString("SomeOfTheEmployeesSelectedAreNotClockedIn", resourceCulture);
            }
        }

        public static string SomeOfTheEmployeesSelectedAreNotClockedInAndWillNotBeAffected {
            get {
                return ResourceManager.GetString("SomeOfTheEmployeesSelectedAreNotClockedInAndWillNotBeAffected", resourceCulture);
            }
        }

        public static string SomeOfTheEmployeesSelectedAreNotOnBreakAndWillNotBeAffected {
            get {
                return ResourceManager.GetString("SomeOfTheEmployeesSelectedAreNotOnBreakAndWillNotBeAffected", resourceCulture);
            }
        }

        public static string SomeOfTheEmployeesSelectedAreOffTheClockAndWillBeClockedIn {
            get {
                return ResourceManager.GetString("SomeOfTheEmployeesSelectedAreOffTheClockAndWillBeClockedIn", resourceCulture);
            }
        }

        public static string SomethingWentWrong {
            get {
                return ResourceManager.GetString("SomethingWentWrong", resourceCulture);
            }
        }

        public static string SorryAnErrorOccurred {
            get {
                return ResourceManager.GetString("SorryAnErrorOccurred", resourceCulture);
            }
        }

        public static string SorryAnErrorOccurredWhileLoadingTheQuote {
            get {
                return ResourceManager.GetString("SorryAnErrorOccurredWhileLoadingTheQuote", resourceCulture);
            }
        }

        public static string SorryAnErrorOccurredWhileUpdatingTheJobStage {
            get {
                return ResourceManager.GetString("SorryAnErrorOccurredWhileUpdatingTheJobStage", resourceCulture);
            }
        }

        public static string SorryANetworkConnectionIsRequiredToViewAQuote {
            get {
                return ResourceManager.GetString("SorryANetworkConnectionIsRequiredToViewAQuote", resourceCulture);
            }
        }

        public static string SorryButAnErrorHasOccurred {
            get {
                return ResourceManager.GetString("SorryButAnErrorHasOccurred", resourceCulture);
            }
        }

        public static string SorryButAnErrorOccurredWhileSelectingTheAction {
            get {
                return ResourceManager.GetString("SorryButAnErrorOccurredWhileSelectingTheAction", resourceCulture);
            }
        }

        public static string SorryButAnErrorOccurredWhileSelectingTheTime {
            get {
                return ResourceManager.GetString("SorryButAnErrorOccurredWhileSelectingTheTime", resourceCulture);
            }
        }

        public static string SorryButItAppearsTakingPhotosForTheAppIsNotSupportedOnThisDevice {
            get {
                return ResourceManager.GetString("SorryButItAppearsTakingPhotosForTheAppIsNotSupportedOnThisDevice", resourceCulture);
            }
        }

        public static string SorryButItLooksLikeThisDeviceDoesntSupportEmailing {
            get {
                return ResourceManager.GetString("SorryButItLooksLikeThisDeviceDoesntSupportEmailing", resourceCulture);
            }
        }

        public static string SorryButItLooksLikeThisDeviceDoesntSupportPhoneCalls {
            get {
                return ResourceManager.GetString("SorryButItLooksLikeThisDeviceDoesntSupportPhoneCalls", resourceCulture);
            }
        }

        public static string SorryButThereWasAnErrorWhenTryingToLoadThisJobPressCloseToReturnToWhereYouWere {
            get {
                return ResourceManager.GetString("SorryButThereWasAnErrorWhenTryingToLoadThisJobPressCloseToReturnToWhereYouWere", resourceCulture);
            }
        }

        public static string SorryButThisJobIsNoLongerAvailablePleaseContactYourSystemAdministrator {
            get {
                return ResourceManager.GetString("SorryButThisJobIsNoLongerAvailablePleaseContactYourSystemAdministrator", resourceCulture);
            }
        }

        public static string SorryButWeCouldntRetrieveTheNecessaryJobInformationToCompleteTheClockInPleaseTryAgainLater {
            get {
                return ResourceManager.GetString("SorryButWeCouldntRetrieveTheNecessaryJobInformationToCompleteTheClockInPleaseTryAgainLater", resourceCulture);
            }
        }

        public static string SorryCouldNotDeleteYourTimePleaseTryAgain {
            get {
                return ResourceManager.GetString("SorryCouldNotDeleteYourTimePleaseTryAgain", resourceCulture);
            }
        }

        public static string SorryFailedToSaveTheCustomerPleaseTryAgain {
            get {
                return ResourceManager.GetString("SorryFailedToSaveTheCustomerPleaseTryAgain", resourceCulture);
            }
        }

        public static string SorrySomethingWentWrong {
            get {
                return ResourceManager.GetString("SorrySomethingWentWrong", resourceCulture);
            }
        }

        public static string SorrySomethingWentWrongPleaseTryAgainLater {
            get {
                return ResourceManager.GetString("SorrySomethingWentWrongPleaseTryAgainLater", resourceCulture);
            }
        }

        public static string SorryTheChatCouldntBeOpenedRightNowPleaseTryAgainLater {
            get {
                return ResourceManager.GetString("SorryTheChatCouldntBeOpenedRightNowPleaseTryAgainLater", resourceCulture);
            }
        }

        public static string SorryTheDialerCouldntBeOpenedRightNowPleaseTryAgainLater {
            get {
                return ResourceManager.GetString("SorryTheDialerCouldntBeOpenedRightNowPleaseTryAgainLater", resourceCulture);
            }
        }

        public static string SorryTheEmailAppCouldntBeOpenedRightNowPleaseTryAgainLater {
            get {
                return ResourceManager.GetString("SorryTheEmailAppCouldntBeOpenedRightNowPleaseTryAgainLater", resourceCulture);
            }
        }

        public static string SorryThisJobDoesntExistOnThisDeviceOrYouDontHaveAccessToClockInToThisJobPleaseContactYourAdministrator {
            get {
                return ResourceManager.GetString("SorryThisJobDoesntExistOnThisDeviceOrYouDontHaveAccessToClockInToThisJobPleaseContactYourAdministrator", resourceCulture);
            }
        }

        public static string SorryUnableToSaveContactTryAgainLater {
            get {
                return ResourceManager.GetString("SorryUnableToSaveContactTryAgainLater", resourceCulture);
            }
        }

        public static string SorryWeCouldntRetrieveYourSchedulePleaseTryAgainLater {
            get {
                return ResourceManager.GetString("SorryWeCouldntRetrieveYourSchedulePleaseTryAgainLater", resourceCulture);
            }
        }

        public static string SorryWeCouldntRetrieveYourTimesheetsPleaseTryAgainLater {
            get {
                return ResourceManager.GetString("SorryWeCouldntRetrieveYourTimesheetsPleaseTryAgainLater", resourceCulture);
            }
        }

        public static string SorryYouAreNotAuthorizedToMakeChangesToYourOwnTimesheet {
            get {
                return ResourceManager.GetString("SorryYouAreNotAuthorizedToMakeChangesToYourOwnTimesheet", resourceCulture);
            }
        }

        public static string SorryYourAccountHasBeenDeactivatedPleaseContactYourAdministratorIfYouveReceivedThisMessageInError {
            get {
                return ResourceManager.GetString("SorryYourAccountHasBeenDeactivatedPleaseContactYourAdministratorIfYouveReceivedThisMessageInError", resourceCulture);
            }
        }

        public static string SorryYourCompanyAccountIsNotActivePleaseContactYourAccountAdministratorForDetails {
            get {
                return ResourceManager.GetString("SorryYourCompanyAccountIsNotActivePleaseContactYourAccountAdministratorForDetails", resourceCulture);
            }
        }

        public static string SorryYourLoginSessionIsNoLongerValidPleaseLogOutAndLogInAgain {
            get {
                return ResourceManager.GetString("SorryYourLoginSessionIsNoLongerValidPleaseLogOutAndLogInAgain", resourceCulture);
            }
        }

        public static string Start {
            get {
                return ResourceManager.GetString("Start", resourceCulture);
            }
        }

        public static string StartABreak {
            get {
                return ResourceManager.GetString("StartABreak", resourceCulture);
            }
        }

        public static string StartBreak {
            get {
                return ResourceManager.GetString("StartBreak", resourceCulture);
            }
        }

        public static string StartBreakForTheSelectedCrew {
            get {
                return ResourceManager.GetString("StartBreakForTheSelectedCrew", resourceCulture);
            }
        }

        public static string StartCrewBreak {
            get {
                return ResourceManager.GetString("StartCrewBreak", resourceCulture);
            }
        }

        public static string StartingBreak {
            get {
                return ResourceManager.GetString("StartingBreak", resourceCulture);
            }
        }

        public static string StartJob {
            get {
                return ResourceManager.GetString("StartJob", resourceCulture);
            }
        }

        public static string StartsInIntDays {
            get {
                return ResourceManager.GetString("StartsInIntDays", resourceCulture);
            }
        }

        public static string StartsInIntHour {
            get {
                return ResourceManager.GetString("StartsInIntHour", resourceCulture);
            }
        }

        public static string StartsInIntHours {
            get {
                return ResourceManager.GetString("StartsInIntHours", resourceCulture);
            }
        }

        public static string StartsInIntWeek {
            get {
                return ResourceManager.GetString("StartsInIntWeek", resourceCulture);
            }
        }

        public static string StartsInIntWeeks {
            get {
                return ResourceManager.GetString("StartsInIntWeeks", resourceCulture);
            }
        }

        public static string StartsSoon {
            get {
                return ResourceManager.GetString("StartsSoon", resourceCulture);
            }
        }

        public static string StartsTomorrow {
            get {
                return ResourceManager.GetString("StartsTomorrow", resourceCulture);
            }
        }

        public static string State {
            get {
                return ResourceManager.GetString("State", resourceCulture);
            }
        }

        public static string StateProvince {
            get {
                return ResourceManager.GetString("StateProvince", resourceCulture);
            }
        }

        public static string StatusChangedSuccessfully {
            get {
                return ResourceManager.GetString("StatusChangedSuccessfully", resourceCulture);
            }
        }

        public static string StatusChangeUnsuccessful {
            get {
                return ResourceManager.GetString("StatusChangeUnsuccessful", resourceCulture);
            }
        }

        public static string Stay {
            get {
                return ResourceManager.GetString("Stay", resourceCulture);
            }
        }

        public static string StayConnected {
            get {
                return ResourceManager.GetString("StayConnected", resourceCulture);
            }
        }

        public static string StopTheClockWhenYoureDone {
            get {
                return ResourceManager.GetString("StopTheClockWhenYoureDone", resourceCulture);
            }
        }

        public static string StoragePermissionNeeded {
            get {
                return ResourceManager.GetString("StoragePermissionNeeded", resourceCulture);
            }
        }

        public static string Street {
            get {
                return ResourceManager.GetString("Street", resourceCulture);
            }
        }

        public static string Su {
            get {
                return ResourceManager.GetString("Su", resourceCulture);
            }
        }

        public static string Subject {
            get {
                return ResourceManager.GetString("Subject", resourceCulture);
            }
        }

        public static string SubmitRequest {
            get {
                return ResourceManager.GetString("SubmitRequest", resourceCulture);
            }
        }

        public static string Subtotal {
            get {
                return ResourceManager.GetString("Subtotal", resourceCulture);
            }
        }

        public static string Success {
            get {
                return ResourceManager.GetString("Success", resourceCulture);
            }
        }

        public static string Summary {
            get {
                return ResourceManager.GetString("Summary", resourceCulture);
            }
        }

        public static string Sun {
            get {
                return ResourceManager.GetString("Sun", resourceCulture);
            }
        }

        public static string Sunday {
            get {
                return ResourceManager.GetString("Sunday", resourceCulture);
            }
        }

        public static string Switch {
            get {
                return ResourceManager.GetString("Switch", resourceCulture);
            }
        }

        public static string SwitchClock {
            get {
                return ResourceManager.GetString("SwitchClock", resourceCulture);
            }
        }

        public static string SwitchCrew {
            get {
                return ResourceManager.GetString("SwitchCrew", resourceCulture);
            }
        }

        public static string SwitchedClock {
            get {
                return ResourceManager.GetString("SwitchedClock", resourceCulture);
            }
        }

        public static string Switching {
            get {
                return ResourceManager.GetString("Switching", resourceCulture);
            }
        }

        public static string SwitchJobOrTask {
            get {
                return ResourceManager.GetString("SwitchJobOrTask", resourceCulture);
            }
        }

        public static string Sync {
            get {
                return ResourceManager.GetString("Sync", resourceCulture);
            }
        }

        public static string Synced {
            get {
                return ResourceManager.GetString("Synced", resourceCulture);
            }
        }

        public static string Syncing {
            get {
                return ResourceManager.GetString("Syncing", resourceCulture);
            }
        }

        public static string SyncingCrew {
            get {
                return ResourceManager.GetString("SyncingCrew", resourceCulture);
            }
        }

        public static string SyncingDotDotDot {
            get {
                return ResourceManager.GetString("SyncingDotDotDot", resourceCulture);
            }
        }

        public static string SyncIntUnsyncedTimes {
            get {
                return ResourceManager.GetString("SyncIntUnsyncedTimes", resourceCulture);
            }
        }

        public static string SyncNow {
            get {
                return ResourceManager.GetString("SyncNow", resourceCulture);
            }
        }

        public static string TakeBreak {
            get {
                return ResourceManager.GetString("TakeBreak", resourceCulture);
            }
        }

        public static string Taken {
            get {
                return ResourceManager.GetString("Taken", resourceCulture);
            }
        }

        public static string TakenRequests {
            get {
                return ResourceManager.GetString("TakenRequests", resourceCulture);
            }
        }

        public static string TakePicture {
            get {
                return ResourceManager.GetString("TakePicture", resourceCulture);
            }
        }

        public static string TapTheClockInButtonToSelectWhichJobAndTaskYoullClockInto {
            get {
                return ResourceManager.GetString("TapTheClockInButtonToSelectWhichJobAndTaskYoullClockInto", resourceCulture);
            }
        }

        public static string TapThePencilButtonToStartWriting {
            get {
                return ResourceManager.GetString("TapThePencilButtonToStartWriting", resourceCulture);
            }
        }

        public static string TapToSelectDate {
            get {
                return ResourceManager.GetString("TapToSelectDate", resourceCulture);
            }
        }

        public static string TapToSelectDays {
            get {
                return ResourceManager.GetString("TapToSelectDays", resourceCulture);
            }
        }

        public static string TapToSelectJob {
            get {
                return ResourceManager.GetString("TapToSelectJob", resourceCulture);
            }
        }

        public static string TapToSelectTaskOptional {
            get {
                return ResourceManager.GetString("TapToSelectTaskOptional", resourceCulture);
            }
        }

        public static string Task {
            get {
                return ResourceManager.GetString("Task", resourceCulture);
            }
        }

        public static string TaskAdded {
            get {
                return ResourceManager.GetString("TaskAdded", resourceCulture);
            }
        }

        public static string TaskNameMustNotBeMoreThan50Characters {
            get {
                return ResourceManager.GetString("TaskNameMustNotBeMoreThan50Characters", resourceCulture);
            }
        }

        public static string TaskRemovedDueToSelectedJobRestrictions {
            get {
                return ResourceManager.GetString("TaskRemovedDueToSelectedJobRestrictions", resourceCulture);
            }
        }

        public static string Taxes {
            get {
                return ResourceManager.GetString("Taxes", resourceCulture);
            }
        }

        public static string Text {
            get {
                return ResourceManager.GetString("Text", resourceCulture);
            }
        }

        public static string Th {
            get {
                return ResourceManager.GetString("Th", resourceCulture);
            }
        }

        public static string TheEmailOrPasswordProvidedIsIncorrectPleaseTryAgain {
            get {
                return ResourceManager.GetString("TheEmailOrPasswordProvidedIsIncorrectPleaseTryAgain", resourceCulture);
            }
        }

        public static string TheEndTimeMustComeAfterTheStartTime {
            get {
                return ResourceManager.GetString("TheEndTimeMustComeAfterTheStartTime", resourceCulture);
            }
        }

        public static string TheMaximumCharacterCountForNotesIs2000 {
            get {
                return ResourceManager.GetString("TheMaximumCharacterCountForNotesIs2000", resourceCulture);
            }
        }

        public static string ThereWasAnErrorWhileDeletingThisEvent {
            get {
                return ResourceManager.GetString("ThereWasAnErrorWhileDeletingThisEvent", resourceCulture);
            }
        }

        public static string ThereWasAProblemSaving {
            get {
                return ResourceManager.GetString("ThereWasAProblemSaving", resourceCulture);
            }
        }

        public static string TheSelectedJobIsNotFoundOnThisDevicePleaseTryingSyncingThisPhoneToGetAnyNewUpdatesAvailable {
            get {
                return ResourceManager.GetString("TheSelectedJobIsNotFoundOnThisDevicePleaseTryingSyncingThisPhoneToGetAnyNewUpdatesAvailable", resourceCulture);
            }
        }

        public static string TheTotalBreakTimeCannotExceedTheTotalClockTime {
            get {
                return ResourceManager.GetString("TheTotalBreakTimeCannotExceedTheTotalClockTime", resourceCulture);
            }
        }

        public static string ThisAndAllTheFollowingShiftsWillBeDeleted {
            get {
                return ResourceManager.GetString("ThisAndAllTheFollowingShiftsWillBeDeleted", resourceCulture);
            }
        }

        public static string ThisCommentHasBeenUpdatedAndYourMentionWasRemoved {
            get {
                return ResourceManager.GetString("ThisCommentHasBeenUpdatedAndYourMentionWasRemoved", resourceCulture);
            }
        }

        public static string ThisCommentWasDeleted {
            get {
                return ResourceManager.GetString("ThisCommentWasDeleted", resourceCulture);
            }
        }

        public static string ThisJobSiteHasAGeofence {
            get {
                return ResourceManager.GetString("ThisJobSiteHasAGeofence", resourceCulture);
            }
        }

        public static string ThisKioskIsTemporarilyLockedOut {
            get {
                return ResourceManager.GetString("ThisKioskIsTemporarilyLockedOut", resourceCulture);
            }
        }

        public static string Thu {
            get {
                return ResourceManager.GetString("Thu", resourceCulture);
            }
        }

        public static string Thursday {
            get {
                return ResourceManager.GetString("Thursday", resourceCulture);
            }
        }

        public static string Time {
            get {
                return ResourceManager.GetString("Time", resourceCulture);
            }
        }

        public static string TimeChangedDetectionFoundationReset {
            get {
                return ResourceManager.GetString("TimeChangedDetectionFoundationReset", resourceCulture);
            }
        }

        public static string TimeClock {
            get {
                return ResourceManager.GetString("TimeClock", resourceCulture);
            }
        }

        public static string TimeOff {
            get {
                return ResourceManager.GetString("TimeOff", resourceCulture);
            }
        }

        public static string TimeRounding {
            get {
                return ResourceManager.GetString("TimeRounding", resourceCulture);
            }
        }

        public static string TimeRoundingIsDisabled {
            get {
                return ResourceManager.GetString("TimeRoundingIsDisabled", resourceCulture);
            }
        }

        public static string TimeSaved {
            get {
                return ResourceManager.GetString("TimeSaved", resourceCulture);
            }
        }

        public static string Timesheets {
            get {
                return ResourceManager.GetString("Timesheets", resourceCulture);
            }
        }

        public static string TimeYouAreTryingToEditIsAlreadyApprovedByYourAdmin {
            get {
                return ResourceManager.GetString("TimeYouAreTryingToEditIsAlreadyApprovedByYourAdmin", resourceCulture);
            }
        }

        public static string Title {
            get {
                return ResourceManager.GetString("Title", resourceCulture);
            }
        }

        public static string To {
            get {
                return ResourceManager.GetString("To", resourceCulture);
            }
        }

        public static string ToClockInEnableLocationAccessForVelraNia {
            get {
                return ResourceManager.GetString("ToClockInEnableLocationAccessForVelraNia", resourceCulture);
            }
        }

        public static string ToClockInEnablePreciseLocationAccessForVelraNia {
            get {
                return ResourceManager.GetString("ToClockInEnablePreciseLocationAccessForVelraNia", resourceCulture);
            }
        }

        public static string Today {
            get {
                return ResourceManager.GetString("Today", resourceCulture);
            }
        }

        public static string TodaysTotalHourMinute {
            get {
                return ResourceManager.GetString("TodaysTotalHourMinute", resourceCulture);
            }
        }

        public static string TodaysTotalMinute {
            get {
                return ResourceManager.GetString("TodaysTotalMinute", resourceCulture);
            }
        }

        public static string Tomorrow {
            get {
                return ResourceManager.GetString("Tomorrow", resourceCulture);
            }
        }

        public static string TooManyInvalidLoginAttemptsWereMadePleaseWaitDotDotDot {
            get {
                return ResourceManager.GetString("TooManyInvalidLoginAttemptsWereMadePleaseWaitDotDotDot", resourceCulture);
            }
        }

        public static string Total {
            get {
                return ResourceManager.GetString("Total", resourceCulture);
            }
        }

        public static string TotalRequested {
            get {
                return ResourceManager.GetString("TotalRequested", resourceCulture);
            }
        }

        public static string TotalTimeCannotExceed24Hours {
            get {
                return ResourceManager.GetString("TotalTimeCannotExceed24Hours", resourceCulture);
            }
        }

        public static string TryAgain {
            get {
                return ResourceManager.GetString("TryAgain", resourceCulture);
            }
        }

        public static string Tu {
            get {
                return ResourceManager.GetString("Tu", resourceCulture);
            }
        }

        public static string Tue {
            get {
                return ResourceManager.GetString("Tue", resourceCulture);
            }
        }

        public static string Tuesday {
            get {
                return ResourceManager.GetString("Tuesday", resourceCulture);
            }
        }

        public static string Type {
            get {
                return ResourceManager.GetString("Type", resourceCulture);
            }
        }

        public static string UnableToCreateJob {
            get {
                return ResourceManager.GetString("UnableToCreateJob", resourceCulture);
            }
        }

        public static string UnableToCreateTask {
            get {
                return ResourceManager.GetString("UnableToCreateTask", resourceCulture);
            }
        }

        public static string UnableToEdit {
            get {
                return ResourceManager.GetString("UnableToEdit", resourceCulture);
            }
        }

        public static string UnableToLocateDefaultSettings {
            get {
                return ResourceManager.GetString("UnableToLocateDefaultSettings", resourceCulture);
            }
        }

        public static string UnableToLoginPleaseTryAgain {
            get {
                return ResourceManager.GetString("UnableToLoginPleaseTryAgain", resourceCulture);
            }
        }

        public static string UnableToRefreshCrewPleaseTryAgain {
            get {
                return ResourceManager.GetString("UnableToRefreshCrewPleaseTryAgain", resourceCulture);
            }
        }

        public static string UnableToSaveCompanyWithoutAName {
            get {
                return ResourceManager.GetString("UnableToSaveCompanyWithoutAName", resourceCulture);
            }
        }

        public static string UnableToSaveCustomerWithoutAFirstName {
            get {
                return ResourceManager.GetString("UnableToSaveCustomerWithoutAFirstName", resourceCulture);
            }
        }

        public static string UnableToUpdateJob {
            get {
                return ResourceManager.GetString("UnableToUpdateJob", resourceCulture);
            }
        }

        public static string UnapprovedTime {
            get {
                return ResourceManager.GetString("UnapprovedTime", resourceCulture);
            }
        }

        public static string UnexpectedResponse {
            get {
                return ResourceManager.GetString("UnexpectedResponse", resourceCulture);
            }
        }

        public static string Unfollow {
            get {
                return ResourceManager.GetString("Unfollow", resourceCulture);
            }
        }

        public static string Unfollowed {
            get {
                return ResourceManager.GetString("Unfollowed", resourceCulture);
            }
        }

        public static string Unlimited {
            get {
                return ResourceManager.GetString("Unlimited", resourceCulture);
            }
        }

        public static string UnrecognizedFace {
            get {
                return ResourceManager.GetString("UnrecognizedFace", resourceCulture);
            }
        }

        public static string UnscheduledShift {
            get {
                return ResourceManager.GetString("UnscheduledShift", resourceCulture);
            }
        }

        public static string UnsyncedTime {
            get {
                return ResourceManager.GetString("UnsyncedTime", resourceCulture);
            }
        }

        public static string UnsyncedTimes {
            get {
                return ResourceManager.GetString("UnsyncedTimes", resourceCulture);
            }
        }

        public static string UpdateSchedule {
            get {
                return ResourceManager.GetString("UpdateSchedule", resourceCulture);
            }
        }

        public static string UpdateStage {
            get {
                return ResourceManager.GetString("UpdateStage", resourceCulture);
            }
        }

        public static string UpdateStatus {
            get {
                return ResourceManager.GetString("UpdateStatus", resourceCulture);
            }
        }

        public static string UpdatingQuoteStatusDotDotDot {
            get {
                return ResourceManager.GetString("UpdatingQuoteStatusDotDotDot", resourceCulture);
            }
        }

        public static string UpgradeTheDeviceToUseChat {
            get {
                return ResourceManager.GetString("UpgradeTheDeviceToUseChat", resourceCulture);
            }
        }

        public static string UploadAttachment {
            get {
                return ResourceManager.GetString("UploadAttachment", resourceCulture);
            }
        }

        public static string UploadingAttachment {
            get {
                return ResourceManager.GetString("UploadingAttachment", resourceCulture);
            }
        }

        public static string UploadingPleaseWait {
            get {
                return ResourceManager.GetString("UploadingPleaseWait", resourceCulture);
            }
        }

        public static string UploadingTimePleaseWait {
            get {
                return ResourceManager.GetString("UploadingTimePleaseWait", resourceCulture);
            }
        }

        public static string UserMustBeAuthenticated {
            get {
                return ResourceManager.GetString("UserMustBeAuthenticated", resourceCulture);
            }
        }

        public static string UserSettings {
            get {
                return ResourceManager.GetString("UserSettings", resourceCulture);
            }
        }

        public static string UseTheSwitchButtonToSelectWhichJobAndTaskYoullShartNext {
            get {
                return ResourceManager.GetString("UseTheSwitchButtonToSelectWhichJobAndTaskYoullShartNext", resourceCulture);
            }
        }

        public static string UsingThisOptionWillRemoveAllExistingRemindersAndReplaceThemWithTheDefaultReminders {
            get {
                return ResourceManager.GetString("UsingThisOptionWillRemoveAllExistingRemindersAndReplaceThemWithTheDefaultReminders", resourceCulture);
            }
        }

        public static string VelraNiaNeedsPermissionToShowYouNotifications {
            get {
                return ResourceManager.GetString("VelraNiaNeedsPermissionToShowYouNotifications", resourceCulture);
            }
        }

        public static string VelraNiaSettings {
            get {
                return ResourceManager.GetString("VelraNiaSettings", resourceCulture);
            }
        }

        public static string VelraNiaWouldLikeToAccessYourLocation {
            get {
                return ResourceManager.GetString("VelraNiaWouldLikeToAccessYourLocation", resourceCulture);
            }
        }

        public static string VelraniaWouldLikeToSendRemindersToKeepYouOnTime {
            get {
                return ResourceManager.GetString("VelraniaWouldLikeToSendRemindersToKeepYouOnTime", resourceCulture);
            }
        }

        public static string View1Comment {
            get {
                return ResourceManager.GetString("View1Comment", resourceCulture);
            }
        }

        public static string View2Comments {
            get {
                return ResourceManager.GetString("View2Comments", resourceCulture);
            }
        }

        public static string ViewAllIntAttachments {
            get {
                return ResourceManager.GetString("ViewAllIntAttachments", resourceCulture);
            }
        }

        public static string ViewAllIntComments {
            get {
                return ResourceManager.GetString("ViewAllIntComments", resourceCulture);
            }
        }

        public static string ViewDetails {
            get {
                return ResourceManager.GetString("ViewDetails", resourceCulture);
            }
        }

        public static string ViewMoreCustomers {
            get {
                return ResourceManager.GetString("ViewMoreCustomers", resourceCulture);
            }
        }

        public static string ViewMoreJobs {
            get {
                return ResourceManager.GetString("ViewMoreJobs", resourceCulture);
            }
        }

        public static string ViewOnMap {
            get {
                return ResourceManager.GetString("ViewOnMap", resourceCulture);
            }
        }

        public static string ViewPdf {
            get {
                return ResourceManager.GetString("ViewPdf", resourceCulture);
            }
        }

        public static string ViewSettings {
            get {
                return ResourceManager.GetString("ViewSettings", resourceCulture);
            }
        }

        public static string W {
            get {
                return ResourceManager.GetString("W", resourceCulture);
            }
        }

        public static string Warning {
            get {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }

        public static string Website {
            get {
                return ResourceManager.GetString("Website", resourceCulture);
            }
        }

        public static string Wed {
            get {
                return ResourceManager.GetString("Wed", resourceCulture);
            }
        }

        public static string Wednesday {
            get {
                return ResourceManager.GetString("Wednesday", resourceCulture);
            }
        }

        public static string WeekDaysMonFri {
            get {
                return ResourceManager.GetString("WeekDaysMonFri", resourceCulture);
            }
        }

        public static string Weekly {
            get {
                return ResourceManager.GetString("Weekly", resourceCulture);
            }
        }

        public static string WeeklyRemindersRequiresAtLeastOneDayOfTheWeekToBeSelected {
            get {
                return ResourceManager.GetString("WeeklyRemindersRequiresAtLeastOneDayOfTheWeekToBeSelected", resourceCulture);
            }
        }

        public static string WeeklyStringAtTime {
            get {
                return ResourceManager.GetString("WeeklyStringAtTime", resourceCulture);
            }
        }

        public static string WellBeBackDateAtTime {
            get {
                return ResourceManager.GetString("WellBeBackDateAtTime", resourceCulture);
            }
        }

        public static string WellBeBackLater {
            get {
                return ResourceManager.GetString("WellBeBackLater", resourceCulture);
            }
        }

        public static string WereHereUntilTime {
            get {
                return ResourceManager.GetString("WereHereUntilTime", resourceCulture);
            }
        }

        public static string WereSorryButAnErrorHasOccurred {
            get {
                return ResourceManager.GetString("WereSorryButAnErrorHasOccurred", resourceCulture);
            }
        }

        public static string WereSorryButThereWasAnErrorWhileTryingToSaveYourTime {
            get {
                return ResourceManager.GetString("WereSorryButThereWasAnErrorWhileTryingToSaveYourTime", resourceCulture);
            }
        }

        public static string WhatDatesWillYouBeAwayQuestionMark {
            get {
                return ResourceManager.GetString("WhatDatesWillYouBeAwayQuestionMark", resourceCulture);
            }
        }

        public static string WhenIm {
            get {
                return ResourceManager.GetString("WhenIm", resourceCulture);
            }
        }

        public static string WhosWorking {
            get {
                return ResourceManager.GetString("WhosWorking", resourceCulture);
            }
        }

        public static string WhosWorkingNow {
            get {
                return ResourceManager.GetString("WhosWorkingNow", resourceCulture);
            }
        }

        public static string WhyAmISeeingThisQuestion {
            get {
                return ResourceManager.GetString("WhyAmISeeingThisQuestion", resourceCulture);
            }
        }

        public static string Work {
            get {
                return ResourceManager.GetString("Work", resourceCulture);
            }
        }

        public static string WouldYouLikeToDiscardTheChangesAndLeaveOrStayAndSaveTheChanges {
            get {
                return ResourceManager.GetString("WouldYouLikeToDiscardTheChangesAndLeaveOrStayAndSaveTheChanges", resourceCulture);
            }
        }

        public static string WouldYouLikeToProvideADescriptionForThisTimeOffOptional {
            get {
                return ResourceManager.GetString("WouldYouLikeToProvideADescriptionForThisTimeOffOptional", resourceCulture);
            }
        }

        public static string WriteYourNotesHere {
            get {
                return ResourceManager.GetString("WriteYourNotesHere", resourceCulture);
            }
        }

        public static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }

        public static string YesDiscardRequest {
            get {
                return ResourceManager.GetString("YesDiscardRequest", resourceCulture);
            }
        }

        public static string YesReset {
            get {
                return ResourceManager.GetString("YesReset", resourceCulture);
            }
        }

        public static string YouAreAlreadyClockedInToTheSelectedJobAndTaskPleaseSelectADifferentJobOrTaskAfterPressingTheButtonToSwitch {
            get {
                return ResourceManager.GetString("YouAreAlreadyClockedInToTheSelectedJobAndTaskPleaseSelectADifferentJobOrTaskAfterPressingTheButtonToSwitch", resourceCulture);
            }
        }

        public static string YouAreNotAuthorizedToModifyJobData {
            get {
                return ResourceManager.GetString("YouAreNotAuthorizedToModifyJobData", resourceCulture);
            }
        }

        public static string YouAreNotAuthorizedToModifyTaskData {
            get {
                return ResourceManager.GetString("YouAreNotAuthorizedToModifyTaskData", resourceCulture);
            }
        }

        public static string YouDoNotHavePermissionToEditTheseEmployeesSchedules {
            get {
                return ResourceManager.GetString("YouDoNotHavePermissionToEditTheseEmployeesSchedules", resourceCulture);
            }
        }

        public static string YouDoNotHavePermissionToMakeChangesThisIsSetByYourEmployerOrEmployeeAdminAndCannotBeChangedHere {
            get {
                return ResourceManager.GetString("YouDoNotHavePermissionToMakeChangesThisIsSetByYourEmployerOrEmployeeAdminAndCannotBeChangedHere", resourceCulture);
            }
        }

        public static string YouDoNotHavePermissionToPerformThisAction {
            get {
                return ResourceManager.GetString("YouDoNotHavePermissionToPerformThisAction", resourceCulture);
            }
        }

        public static string YouDoNotHavePermissionToRemoveThisSchedule {
            get {
                return ResourceManager.GetString("YouDoNotHavePermissionToRemoveThisSchedule", resourceCulture);
            }
        }

        public static string YouDoNotHaveWriteAccessToInvoices {
            get {
                return ResourceManager.GetString("YouDoNotHaveWriteAccessToInvoices", resourceCulture);
            }
        }

        public static string YouMustOpenTheVelraNiaSettingsAppInfoAndGrantPermissionToAccessLocation {
            get {
                return ResourceManager.GetString("YouMustOpenTheVelraNiaSettingsAppInfoAndGrantPermissionToAccessLocation", resourceCulture);
            }
        }

        public static string YouMustOpenTheVelraNiaSettingsAppInforAndGrantTheAllowAllTheTimeLocationPermission {
            get {
                return ResourceManager.GetString("YouMustOpenTheVelraNiaSettingsAppInforAndGrantTheAllowAllTheTimeLocationPermission", resourceCulture);
            }
        }

        public static string YouMustProvideAnAnswerBeforeYouCanClockOutYouCanStopTheClockOutProcessBySelectingCancel {
            get {
                return ResourceManager.GetString("YouMustProvideAnAnswerBeforeYouCanClockOutYouCanStopTheClockOutProcessBySelectingCancel", resourceCulture);
            }
        }

        public static string YourAccountHasBeenTemporarilyLockedAfterTooManyFailedLoginAttemptsPleaseContactSupportForAssistance {
            get {
                return ResourceManager.GetString("YourAccountHasBeenTemporarilyLockedAfterTooManyFailedLoginAttemptsPleaseContactSupportForAssistance", resourceCulture);
            }
        }

        public static string YourCompany {
            get {
                return ResourceManager.GetString("YourCompany", resourceCulture);
            }
        }

        public static string YourCompanyCanSpecifyIfTheyWantToAskQuestionsBeforeClockingOutForEmployeesBasedOnTheirDepartmentLocationOrJob {
            get {
                return ResourceManager.GetString("YourCompanyCanSpecifyIfTheyWantToAskQuestionsBeforeClockingOutForEmployeesBasedOnTheirDepartmentLocationOrJob", resourceCulture);
            }
        }

        public static string YourCompanyHasQuestionsForYouBasedOnYourDepartmentLocationOrJobSelection {
            get {
                return ResourceManager.GetString("YourCompanyHasQuestionsForYouBasedOnYourDepartmentLocationOrJobSelection", resourceCulture);
            }
        }

        public static string YourCompanyMakesUseOfTheTimeOffFeatureHoweverYouHaventBeenAssignedToAnyPoliciesIfYouFeelThisIsInErrorPleaseContactYouManagerOrEmployer {
            get {
                return ResourceManager.GetString("YourCompanyMakesUseOfTheTimeOffFeatureHoweverYouHaventBeenAssignedToAnyPoliciesIfYouFeelThisIsInErrorPleaseContactYouManagerOrEmployer", resourceCulture);
            }
        }

        public static string YourCurrentBalance {
            get {
                return ResourceManager.GetString("YourCurrentBalance", resourceCulture);
            }
        }

        public static string YourEmployerHasRequiredLocationServicesAndOrPreciseLocationBePermittedWhileClockedIn {
            get {
                return ResourceManager.GetString("YourEmployerHasRequiredLocationServicesAndOrPreciseLocationBePermittedWhileClockedIn", resourceCulture);
            }
        }

        public static string YourEmployerHasSetRequirementsForKeepingLocationPermissions {
            get {
                return ResourceManager.GetString("YourEmployerHasSetRequirementsForKeepingLocationPermissions", resourceCulture);
            }
        }

        public static string YourEmployerHasSetRequirementsForKeepingYourLocationServicesEnabledButTheyHaveBeenDisabled {
            get {
                return ResourceManager.GetString("YourEmployerHasSetRequirementsForKeepingYourLocationServicesEnabledButTheyHaveBeenDisabled", resourceCulture);
            }
        }

        public static string YoureNotPermittedToPerformThisAction {
            get {
                return ResourceManager.GetString("YoureNotPermittedToPerformThisAction", resourceCulture);
            }
        }

        public static string YourLocationIsSavedEveryTimeYouClockIn {
            get {
                return ResourceManager.GetString("YourLocationIsSavedEveryTimeYouClockIn", resourceCulture);
            }
        }

        public static string YourLoginHasExpiredOrChanged {
            get {
                return ResourceManager.GetString("YourLoginHasExpiredOrChanged", resourceCulture);
            }
        }

        public static string YourRemainingHoursMinusAnyPendingRequests {
            get {
                return ResourceManager.GetString("YourRemainingHoursMinusAnyPendingRequests", resourceCulture);
            }
        }

        public static string YourResponse {
            get {
                return ResourceManager.GetString("YourResponse", resourceCulture);
            }
        }

        public static string YourSingInLinkHasBeenSentToEmail {
            get {
                return ResourceManager.GetString("YourSingInLinkHasBeenSentToEmail", resourceCulture);
            }
        }

        public static string YourTimeOffIsNotLimited {
            get {
                return ResourceManager.GetString("YourTimeOffIsNotLimited", resourceCulture);
            }
        }

        public static string YouveBeenOnBreakForAHalfAnHour {
            get {
                return ResourceManager.GetString("YouveBeenOnBreakForAHalfAnHour", resourceCulture);
            }
        }

        public static string YouveBeenWorkingForAbout4HoursTimeForABreak {
            get {
                return ResourceManager.GetString("YouveBeenWorkingForAbout4HoursTimeForABreak", resourceCulture);
            }
        }

        public static string YouveMadeChangesToTheseNotesButHaventSave {
            get {
                return ResourceManager.GetString("YouveMadeChangesToTheseNotesButHaventSave", resourceCulture);
            }
        }

        public static string YouveMadeChangesToThisTimeSegmentWouldYouLikeToDiscardTheChangesAndLeaveOrStayAndSaveTheChanges {
            get {
                return ResourceManager.GetString("YouveMadeChangesToThisTimeSegmentWouldYouLikeToDiscardTheChangesAndLeaveOrStayAndSaveTheChanges", resourceCulture);
            }
        }

        public static string YouveWorkedAbout8HoursSoFarDontForgetToClockOutWhenYoureFinished {
            get {
                return ResourceManager.GetString("YouveWorkedAbout8HoursSoFarDontForgetToClockOutWhenYoureFinished", resourceCulture);
            }
        }

        public static string YouWillStayClockedInAndYourResponsesWillNotBeSaved {
            get {
                return ResourceManager.GetString("YouWillStayClockedInAndYourResponsesWillNotBeSaved", resourceCulture);
            }
        }

        public static string All {
            get {
                return ResourceManager.GetString("All", resourceCulture);
            }
        }
    }
}
