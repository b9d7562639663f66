using Android.App;
using Android.Content;
using Android.OS;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;

namespace VelraNia.Mobile.Droid.Common
{
    /// <summary>
    /// Tells the user that a newer version of the app is available and offers to open its store page.
    /// </summary>
    public class VersionUpdateDialog : DialogFragment
    {
        private const string DialogTag = "version_update";

        [Inject]
        IReportingService _reportingService { get; set; }

        public static void Show(FragmentManager manager)
        {
            // Keeps a second dialog from stacking while one is still attached under the same tag.
            if (manager.FindFragmentByTag(DialogTag) != null)
            {
                return;
            }

            new VersionUpdateDialog().Show(manager, DialogTag);
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // Must run before the positive button handler uses _reportingService.
            ServiceInjector.InjectProperties(this);

            return new AlertDialog.Builder(Activity)
                .SetTitle(GetString(Resource.String.version_update_title))
                .SetMessage(GetString(Resource.String.version_update_message))
                .SetPositiveButton(GetString(Resource.String.version_update_button), (s, e) =>
                {
                    _reportingService.Event(ReportingEvents.AppUpdated);
                    OpenStorePage(Activity);
                })
                .SetNegativeButton(LocalizedStrings.Cancel, (s, e) => { })
                .Create();
        }

        public static void OpenStorePage(Context context)
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + context.PackageName));
            intent.AddFlags(ActivityFlags.NewTask);
            try
            {
                context.StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {
            }
        }
    }
}
