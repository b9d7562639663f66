using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;

namespace VelraNia.Mobile.Droid.Common
{
    /// <summary>
    /// Shown instead of the app when its version is no longer supported: the only way on is the update.
    /// </summary>
    [Activity(Label = "AppLockedActivity", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/VelraNiaTheme")]
    public class AppLockedActivity : AppCompatActivity
    {
        public static Intent GetIntent(Context context)
        {
            var intent = new Intent(context, typeof(AppLockedActivity));
            // NewTask together with ClearTask drops every other activity in the task, so back
            // navigation cannot return into the app.
            intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
            return intent;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_app_locked);

            FindViewById(Resource.Id.app_locked_update_btn).SetOnClickListener(new OnClickListener(v =>
            {
                VersionUpdateDialog.OpenStorePage(this);
            }));
        }

        public override void OnBackPressed()
        {
            // Back finishes this activity and those below it with the same affinity, instead of
            // revealing an app screen underneath.
            FinishAffinity();
        }
    }
}
