using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.UI;
using Newtonsoft.Json;

namespace VelraNia.Mobile.Droid.Features.Kiosk
{
    /// <summary>
    /// Full-screen kiosk host with three panes: info panel, navigation and content. Each content
    /// fragment sets the surrounding chrome through UIOptions.
    /// </summary>
    [Activity(Label = "KioskActivity", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/VelraNiaTheme")]
    public class KioskActivity : AppCompatActivity
    {
        /// <summary>
        /// Stored flag that is true while the kiosk is active. It is set for a new session and
        /// cleared only by ExitKiosk.
        /// </summary>
        private const string IsInKioskModeKey = "IsInKioskMode";
        private const string IsNewSessionKey = "is-new-session";
        private const string AdminKey = "admin";

        /// <summary>
        /// A fresh instance is built for every ApplyUIOptions call, so nothing carries over from
        /// the previous fragment. By default only the main logo panel is shown.
        /// </summary>
        public class UIOptions
        {
            public bool ShowMainLogoPanel { get; set; } = true;
            public bool ShowLogoExitButton { get; set; }
            public bool ShowCurrentUser { get; set; }
            public bool ShowInfoPanel { get; set; }
            public bool ShowNavigation { get; set; }
            public bool ShowBackButton { get; set; }
        }

        [Inject] private IKeyValueStore _keyValueStore { get; set; }

        private View _logoPanel;
        private View _logoExitButton;
        private TextView _currentUserText;
        private View _infoPanel;
        private View _navigationPanel;
        private View _progress;
        private NavigationFragment _navigationFragment;

        public KioskAdminModel Admin { get; private set; }
        public Employee CurrentUser { get; set; }
        public bool IsExitRequested { get; set; }

        public static Intent CreateIntent(Context context, bool isNewSession, KioskAdminModel admin)
        {
            var intent = new Intent(context, typeof(KioskActivity));
            intent.PutExtra(IsNewSessionKey, isNewSession);
            // The admin travels as a JSON string and is deserialized in OnCreate.
            intent.PutExtra(AdminKey, JsonConvert.SerializeObject(admin));
            return intent;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            this.InjectProperties();

            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);

            SetContentView(Resource.Layout.kiosk_activity);

            // The launching intent is kept across recreation, so Admin is rebuilt from it on every
            // create.
            Admin = JsonConvert.DeserializeObject<KioskAdminModel>(Intent.GetStringExtra(AdminKey));

            // Only a new session writes the flag. A recreated activity leaves the stored value as
            // it is.
            if (Intent.GetBooleanExtra(IsNewSessionKey, false))
            {
                _keyValueStore.Set(IsInKioskModeKey, true);
            }

            _logoPanel = FindViewById(Resource.Id.kiosk_logo_panel);
            _logoExitButton = FindViewById(Resource.Id.kiosk_logo_exit_button);
            _currentUserText = FindViewById<TextView>(Resource.Id.kiosk_current_user);
            _infoPanel = FindViewById(Resource.Id.kiosk_info_panel);
            _navigationPanel = FindViewById(Resource.Id.kiosk_navigation);
            _progress = FindViewById(Resource.Id.kiosk_progress);

            // This does not leave the kiosk. It arms IsExitRequested, so the next PIN entered is
            // checked against the admin's PIN.
            _logoExitButton.SetOnClickListener(new OnClickListener(v =>
            {
                IsExitRequested = true;
                Toast.MakeText(this, LocalizedStrings.Exit, ToastLength.Short).Show();
            }));

            // After recreation the fragment manager restores the panes itself, and adding them
            // again would duplicate them. Only the navigation reference is looked up again.
            if (savedInstanceState is null)
            {
                _navigationFragment = new NavigationFragment();

                SupportFragmentManager.BeginTransaction()
                    .Replace(Resource.Id.kiosk_info_panel, new InfoPanelFragment())
                    .Replace(Resource.Id.kiosk_navigation, _navigationFragment)
                    .Replace(Resource.Id.kiosk_content, new KioskEntryFragment())
                    .Commit();
            }
            else
            {
                _navigationFragment = SupportFragmentManager.FindFragmentById(Resource.Id.kiosk_navigation) as NavigationFragment;
            }
        }

        public void ApplyUIOptions(KioskBaseFragment fragment)
        {
            var options = new UIOptions();
            fragment.OnSetUIOptions(options);

            _logoPanel.Visibility = options.ShowMainLogoPanel ? ViewStates.Visible : ViewStates.Gone;
            // Invisible rather than Gone keeps the space of these two views, so the header does
            // not shift.
            _logoExitButton.Visibility = options.ShowLogoExitButton ? ViewStates.Visible : ViewStates.Invisible;
            _currentUserText.Visibility = options.ShowCurrentUser ? ViewStates.Visible : ViewStates.Invisible;
            _currentUserText.Text = CurrentUser?.FullName;
            _infoPanel.Visibility = options.ShowInfoPanel ? ViewStates.Visible : ViewStates.Gone;
            _navigationPanel.Visibility = options.ShowNavigation ? ViewStates.Visible : ViewStates.Gone;

            // The back-button state is applied only once the navigation fragment has a view.
            if (_navigationFragment?.View != null)
            {
                _navigationFragment.ShowBackButton = options.ShowBackButton;
            }
        }

        public void Push(KioskBaseFragment fragment)
        {
            // Each push is a back-stack entry. The entry fragment from OnCreate is not on the
            // stack, so it remains the root that Pop and EndSessionAndReturn return to.
            SupportFragmentManager.BeginTransaction()
                .Replace(Resource.Id.kiosk_content, fragment)
                .AddToBackStack(null)
                .Commit();
        }

        public void Pop()
        {
            if (SupportFragmentManager.BackStackEntryCount > 0)
            {
                SupportFragmentManager.PopBackStack();
            }
        }

        public void ShowInfoPanel()
        {
            _infoPanel.Visibility = ViewStates.Visible;
        }

        public void HideInfoPanel()
        {
            _infoPanel.Visibility = ViewStates.Gone;
        }

        public void BeginWork()
        {
            RunOnUiThread(() => _progress.Visibility = ViewStates.Visible);
        }

        public void EndWork()
        {
            RunOnUiThread(() => _progress.Visibility = ViewStates.Gone);
        }

        public void EndSessionAndReturn()
        {
            CurrentUser = null;
            // A null name with the inclusive flag pops every entry, which leaves the entry
            // fragment showing.
            SupportFragmentManager.PopBackStack(null, AndroidX.Fragment.App.FragmentManager.PopBackStackInclusive);
        }

        public void ExitKiosk()
        {
            // The flag is cleared before finishing, and Ok tells the caller the kiosk ended
            // normally.
            _keyValueStore.Set(IsInKioskModeKey, false);
            SetResult(Result.Ok, new Intent());
            Finish();
        }

        public override void OnBackPressed()
        {
            // Back never reaches base.OnBackPressed, so the back key alone never closes the kiosk.
            // The content fragment gets the first chance to handle it.
            if (SupportFragmentManager.FindFragmentById(Resource.Id.kiosk_content) is KioskBaseFragment fragment
                && fragment.OnBackButtonPressed())
            {
                return;
            }

            Pop();
        }
    }
}
