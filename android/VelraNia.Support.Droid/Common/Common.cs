/*
 * Gathers the tag strings used when fragments are added, so that code elsewhere can find a
 * fragment again through the FragmentManager by the same tag.
 */
using Android.App;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using VelraNia.Support.Droid.Navigation;

namespace VelraNia.Support.Droid.Common
{
    public static class AndroidConstants
    {
        /// <summary>
        /// The FragmentManager stores the string value, not the constant name. Code that looks a
        /// fragment up by tag has to use the same constant, and two screens must not share a value.
        /// </summary>
        public static class FragmentTags
        {
            public const string PermissionDetails = "permission_details";
            public const string TaskPicker = "task_picker";
            public const string NetworkLocationOff = "network_location_off";
            public const string SyncIndicator = "sync_indicator";
            /// <summary>
            /// The value "gps_indicator" does not follow the constant name, so a search for the
            /// literal tag must use this string.
            /// </summary>
            public const string GpsPrimerIndicator = "gps_indicator";
            public const string JobPicker = "job_picker";
            public const string JobSearch = "job_search";
            public const string JobDetails = "job_details";
            public const string AttachmentDetails = "attachment_details";
            public const string AttachmentIndex = "attachment_index";
            public const string CrewClock = "crew_clock";
            public const string AddJob = "add_job";
            public const string AddTask = "add_task";
            public const string ClockIn = "clock_in";
            public const string TimeClock = "time_clock";
            public const string NotesEditView = "notes_edit_view";
            public const string Timeline = "timeline";
            /// <summary>
            /// The value carries a "_view" suffix that the constant name lacks.
            /// </summary>
            public const string Himlt = "himlt_view";
            public const string EmailSettings = "email_settings";
            public const string ContactDetails = "contact_details";
            public const string CustomerDetails = "customer_details";
            public const string GeoFenceInfo = "geofence_info";
            /// <summary>
            /// These two values drop the "comm" from the constant names.
            /// </summary>
            public const string JobDetailsCommTabs = "jobdetails_tabs";
            public const string CustomerDetailsCommTabs = "customerdetails_tabs";
        }
    }
}
