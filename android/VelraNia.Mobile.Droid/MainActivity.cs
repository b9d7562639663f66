/*
 * Hosts the app's main Android screen. It is a single activity whose navigation drawer swaps root
 * fragments into one container, and it provides the dialogs, toasts and navigation that other code
 * reaches through IDialogs and IActivityNavigation. At startup it chooses between login, a
 * link-login token, resuming kiosk mode and the time clock root; later intents route
 * push-notification taps to customer or job details. Each employee emission rebuilds the drawer,
 * removes items the permissions forbid and runs a location check that can clock the user out.
 * SetRoot, the back-stack listener and the back-press chain share _currentMenuRoot, the back stack
 * count and the stored notification flag, which keeps the toolbar title, the hamburger or up
 * arrow, and exit behaviour in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using VelraNia.Mobile.Domain;
using AndroidX.DrawerLayout.Widget;
using Android.Views;
using Android.Widget;
using Google.Android.Material.Navigation;
using Google.Android.Material.Snackbar;
using AndroidX.Core.Content.Resources;
using AndroidX.Core.View;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Features.Kiosk;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Droid.Features.Login;
using VelraNia.Mobile.Droid.Helpers;
using VelraNia.Mobile.Droid.Implementations;
using VelraNia.Mobile.Droid.Implementations.FileResolution;
using VelraNia.Mobile.Droid.Implementations.FileResolution.Resolvers;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Droid.Features.CrewClock;
using VelraNia.Mobile.Droid.Features.Notifications;
using VelraNia.Mobile.Droid.Customer;
using VelraNia.Mobile.Droid.Features.JobDetails;
using VelraNia.Mobile.Droid.Features.Quotes.QuoteMain;
using VelraNia.Mobile.Droid.Features.SyncView;
using VelraNia.Mobile.Droid.Features.Settings;
using VelraNia.Mobile.Droid.Features.Support;
using VelraNia.Mobile.Droid.Features.Schedule;
using VelraNia.Mobile.Droid.Features.TimeOff;
using VelraNia.Mobile.Droid.Features.TimeSheets;
using VelraNia.Mobile.Droid.Features.WhosWorkingNow;
using VelraNia.Mobile.Droid.Features.TimeTracking.TimeContainer;
using VelraNia.Mobile.Droid.Navigation;
using VelraNia.Support.Droid.Navigation;
using VelraNia.Mobile.FileResolution;
using VelraNia.Mobile.Storage;
using FFImageLoading;
using Xamarin.Essentials;
using VelraNia.Mobile.Services.AppSettings;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.Services.TimeOff;
using VelraNia.Mobile.Services.Versioning;
using VelraNia.Locale;
using Java.Interop;
using VelraNia.FeatureFlags;
using VelraNia.Mobile.Domain.ApplicationMessages;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.TimeTracking.States;
using VelraNia.Mobile.UI.Customers;
using VelraNia.Mobile.UI.CrewClock;
using VelraNia.Mobile.UI.Notification;
using VelraNia.Mobile.UI.Quotes;
using VelraNia.Mobile.UI.Sync;
using VelraNia.Mobile.UI.TimeTracking.JobDetails;
using VelraNia.Mobile.UI.TimeTracking.TimeContainer.View;
using VelraNia.Mobile.UI.Views;
using AndroidX.Activity.Result;
using Plugin.CurrentActivity;
using Fragment = AndroidX.Fragment.App.Fragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace VelraNia.Mobile.Droid
{
    /// <summary>
    /// The activity runs as a single task, so a later launch intent reaches the existing instance
    /// through OnNewIntent instead of creating another activity. Screen size and orientation
    /// changes are declared as handled by the activity, so they don't recreate it and lose the
    /// drawer, subscriptions or back stack. The screen is locked to portrait.
    /// </summary>
    [Activity(Label = "VelraNia",
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation,
        LaunchMode = LaunchMode.SingleTask,
        Theme = "@style/VelraNiaTheme",
        ScreenOrientation= ScreenOrientation.Portrait)]
    public class MainActivity : AppCompatActivity,
        IDialogs,
        IActivityNavigation,
        NavigationView.IOnNavigationItemSelectedListener,
        FragmentManager.IOnBackStackChangedListener
    {
        #region Private Constant Fields

        /// <summary>
        /// Request code for the kiosk activity started by BeginKiosk; OnActivityResult matches it
        /// to read the show-login flag back. CheckIsInKioskMode starts the kiosk without a request
        /// code, so no result comes back on that path.
        /// </summary>
        const int KioskRequestCode = 42;
        /// <summary>
        /// Boolean extra in the kiosk activity's result data; when it is true, OnActivityResult
        /// sends the user to the login screen.
        /// </summary>
        const string ShowLoginKey = "show_login";

        #endregion

        #region Private Static Variables

        /// <summary>
        /// Static, so one loading dialog is shared by every instance of the activity; ShowLoading
        /// replaces it and HideLoading clears it.
        /// </summary>
        static Android.App.AlertDialog  progressSpinner;

        #endregion

        #region Private Fields

        /// <summary>
        /// The drawer item whose fragment is the current root of the back stack. Null means no root
        /// is recorded, which makes SetRoot pop everything to the root before installing a new one;
        /// ShowLogin and OnNewIntent clear it for that reason. HandleBackPressed reads its id to
        /// choose between arming exit and returning to the time clock.
        /// </summary>
        IMenuItem _currentMenuRoot;

        #endregion

        #region Protected Fields

        /// <summary>
        /// Intent extra holding a link-login token; CreateIntentForLinkLogin writes it and
        /// ProceedWithAuthToken reads it.
        /// </summary>
        const string AuthTokenKey = "auth-token";

        /// <summary>
        /// Request code for LoginActivity; a successful result installs the time clock as root.
        /// </summary>
        const int LoginResultCode = 101;

        /// <summary>
        /// Boolean extra checked in OnNewIntent; when it is set, the current root is dropped and
        /// the time clock is rebuilt from scratch.
        /// </summary>
        public const string SetToRootFromScheduleClockIn = "SetToRootFromScheduleClockIn";
        public const string GoToJobDetails = "GoToJobDetails";
        public const string ScheduleJobId = "ScheduleJobId";

        Button _announcementButton;
        DrawerLayout _drawer;
        ActionBarDrawerToggle _drawerToggle;
        /// <summary>
        /// Set by the first back press on the time clock root and cleared by a delayed handler 2000
        /// ms later; a back press while it is set closes the app.
        /// </summary>
        bool _doubleBackPress;
        /// <summary>
        /// Marks that the toolbar navigation button, not the system back button, started the back
        /// handling, so at root level HandleBackPressed opens the drawer instead of going back.
        /// </summary>
        bool _menuPressed { get; set; }
        IMenu _mainNavMenu;
        Google.Android.Material.AppBar.AppBarLayout _appBarLayout;
        IDisposable _employeeSub;
        IDisposable _syncQueueSub;
        /// <summary>
        /// Pushes back presses to subscribers of BackPressListener; while anything is subscribed,
        /// the default back handling is skipped.
        /// </summary>
        readonly Subject<object> _backPressSub = new Subject<object>();
        /// <summary>
        /// Launcher for the permission request raised after a forced clock-out; its callback is
        /// OnMultiplePermissionCallback. Both launchers are registered in OnCreate, because
        /// activity result launchers must be registered before the activity starts.
        /// </summary>
        private ActivityResultLauncher _multiplePermissionActivityResultLauncher;
        private ActivityResultLauncher _requestPostNotificationPermissionActivityResultLauncher;
        private OnBackPressedCallBackAction _onBackPressedCallBackAction;

        [InjectAttribute] INotificationRegistry _notificationRegistry { get; set; }

        #endregion

        #region Public Properties

        /// <summary>
        /// Plain launch intent with no extras, so OnCreate takes the normal login or time clock
        /// path.
        /// </summary>
        public static Intent CreateIntentForNewStartup(Context context)
        {
            var intent = new Intent(context, typeof(MainActivity));
            return intent;
        }

        /// <summary>
        /// Carries the token under AuthTokenKey; ProceedWithAuthToken starts LoginActivity with it
        /// only when nobody is logged in.
        /// </summary>
        public static Intent CreateIntentForLinkLogin(Context context, string token)
        {
            var intent = new Intent(context, typeof(MainActivity));
            intent.PutExtra(AuthTokenKey, token);
            return intent;
        }

        /// <summary>
        /// Called by screens that intercepted a back press. Passing true resumes the default
        /// handling, because OnCreate sets this to call HandleBackPressed; passing false drops the
        /// press.
        /// </summary>
        public Action<bool> BackNavInterceptor
        {
            get;
            set;
        }

        public IObservable<object> BackPressListener => _backPressSub;

        /// <summary>
        /// Returns the top back stack entry, or null when the stack is empty (a count of 0 gives
        /// index -1).
        /// </summary>
        private FragmentManager.IBackStackEntry GetCurrentEntryInStack()
        {
            var fm = SupportFragmentManager;
            var lastItemPos = fm.BackStackEntryCount - 1;
            if (lastItemPos < 0) return null;
            return fm.GetBackStackEntryAt(lastItemPos);
        }

        /// <summary>
        /// Turns a back stack entry name into the toolbar title. Names that parse as MenuType
        /// (case-sensitive) map to localized titles. Other names, such as the menu titles SetRoot
        /// uses as back stack names, are shown unchanged. Enum.TryParse also accepts numeric
        /// strings, so a name like "3" parses, and an undefined value reaches the default branch,
        /// which prints the number.
        /// </summary>
        private string GetToolbarTitleFromBackStackItem(string bsItemName)
        {
            if (Enum.TryParse(bsItemName, false, out MenuType menuType))

            {
                switch (menuType)
                {
                    case MenuType.Clock: return LocalizedStrings.TimeClock;
                    case MenuType.Crew: return LocalizedStrings.SelectCrew;
                    case MenuType.Kiosk: return LocalizedStrings.KioskMode;
                    case MenuType.WhosWorkingNow: return LocalizedStrings.WhosWorking;
                    case MenuType.TimeSheet: return LocalizedStrings.Timesheets;
                    case MenuType.Schedule: return LocalizedStrings.Schedule;
                    case MenuType.TimeOff: return LocalizedStrings.TimeOff;
                    case MenuType.Quote: return LocalizedStrings.Quotes;
                    case MenuType.Notification: return LocalizedStrings.Notifications;
                    case MenuType.Sync: return LocalizedStrings.Sync;
                    case MenuType.Support: return LocalizedStrings.ContactUs;
                    case MenuType.Settings: return LocalizedStrings.Settings;
                    default:
                        return $"{menuType}"; //fallback to show whatever value
                }
            }
            else
            {
                return bsItemName;
            }
        }

        [InjectAttribute] IViewFactory _viewFactory { get; set; }

        #endregion

        #region Services

        [InjectAttribute] ICommentService _commentService { get; set; }
        [InjectAttribute] Mobile.Services.Jobs.IJobService _jobService { get; set; }
	    [InjectAttribute] Mobile.UI.Helpers.IAttestationHelper _attestationHelper { get; set; }

        [InjectAttribute] Func<User> _getUser { get; set; }
        [InjectAttribute] IReportingService _reportingService { get; set; }
        [InjectAttribute] ApplicationMessageDispatcher _applicationMessageDispatcher { get; set; }
        [InjectAttribute] Mobile.Services.Employees.IEmployeeService _employeeService { get; set; }
        [InjectAttribute] Mobile.Services.DataPersistence.IKeyValueStore _keyValueStore { get; set; }
        [InjectAttribute] Func<IVersionService> _versionServiceFactory { get; set; }
        [InjectAttribute] FileSelectorCallbacks _fileSelectorCallbacks { get; set; }
        [InjectAttribute] Interfaces.ISynchronizer _synchronizer { get; set; }
        [InjectAttribute] ITimeClock _timeClock { get; set; }
        [InjectAttribute] INotificationService _notificationService { get; set; }
        [InjectAttribute] IStorageUtils _storageUtils { get; set; }
        [InjectAttribute] IFeatureSet<Mobile.Core.Features> _featureSet { get; set; }
        [InjectAttribute] ISettingsService _settingsService { get; set; }
        [InjectAttribute] IAnnouncementService _announcementService { get; set; }

        #endregion

        #region IDialogs Implementation

        /// <summary>
        /// Shows a dialog with one button, labelled with the localized OK text unless given. While
        /// the app is in the background nothing is shown and the call returns without error.
        /// </summary>
        public void Alert(string message, string title = null, string buttonText = null)
        {
            if(!App.IsInForeground)
            {
                return;
            }

            if (buttonText == null)
            {
                buttonText = LocalizedStrings.Ok;
            }

            var alert = Common.Dialogs.AlertWithContinuation(
                this, title, message, () => { new DialogCloseOnClickListener(); }, buttonText);

            ((Android.App.Dialog)alert).Show();
        }

        /// <summary>
        /// Works like Alert, but returns a task that completes when the button's continuation runs.
        /// In the background the task is already complete, so awaiting callers continue at once
        /// without the user seeing anything.
        /// </summary>
        public Task AlertAsync(string message, string title = null, string okText = null)
        {
            if(!App.IsInForeground)
            {
                return Task.FromResult(0);
            }

            if(okText == null)
            {
                okText = LocalizedStrings.Ok;
            }

            var tcs = new TaskCompletionSource<bool>();
            var alert = Common.Dialogs.AlertWithContinuation(this, title, message, () => tcs.SetResult(true), okText);

            ((Android.App.Dialog)alert).Show();
            return tcs.Task;
        }

        /// <summary>
        /// Resolves to the boolean the dialog helper reports through its callback. In the
        /// background it resolves to false at once, so callers treat a prompt that was never shown
        /// as declined.
        /// </summary>
        public Task<bool> Confirm(string title, string message, string confirmBtn = null, string cancelBtn = null)
        {
            if(!App.IsInForeground)
            {
                return Task.FromResult(false);
            }

            if(confirmBtn == null)
            {
                confirmBtn = LocalizedStrings.Ok;
            }
            if(cancelBtn == null)
            {
                cancelBtn = LocalizedStrings.Cancel;
            }

            var tcs = new TaskCompletionSource<bool>();
            var confirm = Common.Dialogs.Confirm(
                this, title, message, confirmBtn, (bool results) => tcs.SetResult(results), cancelBtn);

            ((Android.App.Dialog)confirm).Show();
            return tcs.Task;
        }

        /// <summary>
        /// Only one spinner exists at a time: the previous one is dismissed and disposed before the
        /// new one is created, so repeated calls don't stack dialogs. Calls while in the background
        /// are ignored.
        /// </summary>
        public void ShowLoading(string message = null)
        {
            if(!App.IsInForeground)
            {
                return;
            }

            if (progressSpinner != null)
            {
                progressSpinner.Dismiss();
                progressSpinner.Dispose();
            }
            progressSpinner = Common.Dialogs.IndeterminateProgress(this, message);

            ((Android.App.Dialog)progressSpinner).Show();
        }

        /// <summary>
        /// Skipped once the activity is destroyed or finishing. The reference is cleared only if
        /// the spinner was showing; a hidden one stays and is disposed by the next ShowLoading. Any
        /// exception from dismissal is reported, not rethrown.
        /// </summary>
        public void HideLoading()
        {
            if(this.IsDestroyed || this.IsFinishing)
            {
                return;
            }
            
            try
            {
                if (progressSpinner != null && ((Android.App.Dialog)progressSpinner).IsShowing)
                {
                    ((Android.App.Dialog)progressSpinner).Dismiss();
                    progressSpinner = null;
                }
            }
            catch(System.Exception unhandledException)
            {
                _reportingService.HandledException(unhandledException);
            }
        }

        /// <summary>
        /// Maps the timeout onto the two toast lengths: 1000 or less gives Short and anything above
        /// gives Long, so 1500 shows a long toast. The exact millisecond value is not otherwise
        /// used.
        /// </summary>
        public void ShowSuccess(string message, int timeout = 1000)
        {
            if(!App.IsInForeground)
            {
                return;
            }

            if (timeout <= 1000)
            {
                Android.Widget.Toast.MakeText(this, message, ToastLength.Short).Show();
            }
            else
            {
                Android.Widget.Toast.MakeText(this, message, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Lists the options in a dialog and resolves to the tapped string. Tapping an item sets
        /// the result first, so the dismissal that follows finds the task complete and TrySetResult
        /// leaves it alone. Closing through the cancel button, back or an outside tap resolves to
        /// cancelText. A null option sets nothing when tapped, so its dismissal also yields
        /// cancelText. In the background the cancelText passed in, possibly null, comes back at
        /// once.
        /// </summary>
        public Task<string> ActionSheet(string title, string cancelText = null, params string[] options)
        {
            if(!App.IsInForeground)
            {
                return Task.FromResult(cancelText);
            }

            if(cancelText == null)
            {
                cancelText = LocalizedStrings.Cancel;
            }

            var tcs = new TaskCompletionSource<string>();

            var alert = new Android.App.AlertDialog.Builder(this)
                .SetTitle(title)
                .SetNeutralButton(cancelText, new DialogCloseOnClickListener())
                .SetAdapter(new ItemAdapter(this, options),
                    (s, e) =>
                    {
                        if (options[e.Which] != null)
                        {
                            var results = options[e.Which];
                            tcs.SetResult(results);
                        }
                    }).Create();
            alert.DismissEvent += (s, e) => tcs.TrySetResult(cancelText);
            alert.Window.SetBackgroundDrawableResource(Resource.Drawable.grey_rounded_corner);
            alert.Show();
            return tcs.Task;
        }

        /// <summary>
        /// The snackbar attaches to the window's root view, so it shows over whatever fragment is
        /// current. It is returned as the IDisposable the interface asks for.
        /// </summary>
        public IDisposable Toast(string message, TimeSpan? dismiss = null)
        {
            var view = Window.DecorView.RootView;
            // A given TimeSpan becomes a millisecond duration (3 seconds gives 3000), which
            // Snackbar accepts as a custom length; without one, the LengthShort constant is used.
            var duration = dismiss.HasValue ? (int) dismiss.Value.TotalMilliseconds : (int) Snackbar.LengthShort;
            var snackBar = Snackbar.Make(view, message, duration);
            snackBar.Show();
            return snackBar;
        }

        /// <summary>
        /// Same as the plain Toast but with an action button. Tapping it runs the action if one was
        /// given, and the snackbar then dismisses itself.
        /// </summary>
        public IDisposable Toast(string message, string actionText, Action action, TimeSpan? dismiss = null)
        {
            var view = Window.DecorView.RootView;
            var duration = dismiss.HasValue ? (int) dismiss.Value.TotalMilliseconds : (int) Snackbar.LengthShort;
            var snackBar = Snackbar.Make(view, message, duration)
                .SetAction(actionText, v => { action?.Invoke(); });
            snackBar.Show();
            return snackBar;
        }

        /// <summary>
        /// Adapter for ActionSheet rows, built on the platform's select-dialog item layout with the
        /// options copied into a new array.
        /// </summary>
        class ItemAdapter : ArrayAdapter<string>
        {
            public ItemAdapter(Context ctx, params string[] options)
                : base(ctx, Android.Resource.Layout.SelectDialogItem, Android.Resource.Id.Text1, options.ToArray())
            {

            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                // Converts 5 dp to pixels with rounding. At density 2.0, 5 * 2.0 + 0.5 = 10.5,
                // which truncates to 10 px; at 2.75 it gives 14.25, so 14 px.
                var padding = (int)(5 * Context.Resources.DisplayMetrics.Density + 0.5);
                var view = base.GetView(position, convertView, parent);
                var textView = view.FindViewById<TextView>(Android.Resource.Id.Text1);

                // Row text is set to 16 dp whatever the layout's default; the drawable padding
                // only matters if a row carries a compound drawable.
                textView.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);
                textView.CompoundDrawablePadding = padding;

                return view;
            }
        }

        /// <summary>
        /// Dismisses the dialog on a click or a cancel. ActionSheet uses it for the neutral cancel
        /// button, so that dismissal fires the DismissEvent that resolves the task with the cancel
        /// text.
        /// </summary>
        private class DialogCloseOnClickListener : Java.Lang.Object, IDialogInterfaceOnClickListener, IDialogInterfaceOnCancelListener
        {
            public void OnCancel(IDialogInterface dialog)
            {
                dialog.Dismiss();
            }

            public void OnClick(IDialogInterface dialog, int which)
            {
                dialog.Dismiss();
            }
        }

        #endregion

        #region Initializer

        /// <summary>
        /// Fills the [Inject] properties. Every injected service in this class is null until this
        /// runs, so OnCreate calls it before touching any of them. The notification registry is
        /// registered only when a user is already logged in.
        /// </summary>
        void Initialize()
        {
            this.InjectProperties();
            
            if (_employeeService.User != null)
            {
                _notificationRegistry.Register();
            }
        }

        #endregion

        #region Lifecycle Methods

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Registered during OnCreate as launchers must be. Only a notification permission that
            // is still denied gets requested, and its callback just warns with a toast when it is
            // refused.
            _requestPostNotificationPermissionActivityResultLauncher =
                ActivityResultHelper.RegisterMultiplePermissionCallback(this, RequestPostNotificationPermissionCallback);
            
            var deniedNotificationPermissions =
                PermissionHelper.FilterForDeniedSelfCheckPermissions(this, new[] { "android.permission.POST_NOTIFICATIONS" });
            if (!deniedNotificationPermissions.IsNullOrEmpty())
            {
                _requestPostNotificationPermissionActivityResultLauncher.Launch(deniedNotificationPermissions.ToArray());
            }

            Initialize();

            _multiplePermissionActivityResultLauncher =
                ActivityResultHelper.RegisterMultiplePermissionCallback(this, OnMultiplePermissionCallback);
     
            // Records the culture from the current configuration as the device culture and applies
            // it before the layout and menu are built.
            var configurationCultureInfo = CultureInfoHelper.GetConfigurationCultureInfo(Resources.Configuration);

            _settingsService.DeviceCultureInfo = configurationCultureInfo;
            _settingsService.SetCultureInfo(configurationCultureInfo, false);

            SetContentView(Resource.Layout.main_activity);

            _appBarLayout = FindViewById<Google.Android.Material.AppBar.AppBarLayout>(Resource.Id.appBarLayout);
            MainToolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(MainToolbar);
            _drawer = FindViewById<DrawerLayout>(Resource.Id.blueprint_drawer);
            // The toggle ties the drawer to the toolbar's hamburger icon, and SyncState draws the
            // icon to match the drawer's current state.
            _drawerToggle = new ActionBarDrawerToggle(
                this,
                _drawer,
                MainToolbar,
                Resource.String.blueprint_drawer_desc_open,
                Resource.String.blueprint_drawer_desc_close);
            _drawer.AddDrawerListener(_drawerToggle);
            _drawerToggle.DrawerIndicatorEnabled = true;
            _drawerToggle.SyncState();

            // The toolbar's navigation button goes through HandleBackNav, which flags the press as
            // a menu tap. At a root screen it opens the drawer; deeper in the stack it acts like
            // back.
            MainToolbar.SetNavigationOnClickListener(new OnClickListener(v =>
            {
                HandleBackNav();
            }));

            var navigationView = FindViewById<NavigationView>(Resource.Id.navigation_view);
            _mainNavMenu = navigationView.Menu;
            navigationView.SetNavigationItemSelectedListener (this);

            _synchronizer.RefreshPermissionStatus();

            // Each employee emission rebuilds the drawer menu, removes items the employee may not
            // use and reruns the location clock-out check. Both menu steps post to the UI thread
            // in call order, or run inline when already on it, so the fresh menu is inflated
            // before its items are retitled and removed.
            _employeeSub = _employeeService.CurrentUser.Subscribe(emp =>
            {
                SetUpNavigationMenu();
                RemoveRestrictedMenus(emp);
                CheckPermissionStatus(emp);
            });

            // Removing before adding keeps the listener from being registered twice on the same
            // fragment manager.
            SupportFragmentManager.RemoveOnBackStackChangedListener(this);
            SupportFragmentManager.AddOnBackStackChangedListener(this);

            BackNavInterceptor = proceedBack =>
            {
                if (proceedBack)
                {
                    HandleBackPressed();
                }
            };

            // System back presses go through the dispatcher into MainBackPressed, the same chain
            // the toolbar uses but without the menu flag.
            _onBackPressedCallBackAction = new OnBackPressedCallBackAction(MainBackPressed);
            OnBackPressedDispatcher.AddCallback(/*lifecycleOwner:*/ this, 
                /*onBackPressedCallback:*/ _onBackPressedCallBackAction);

            //proceeding with these steps in this order below because SetRoot() calls .ExecutePendingTransactions()
            //so if a previous fragment still exists this null-reference.

            if (ProceedWithAuthToken(Intent))
            {
                return;
            }
            
            // With no logged-in user, the login screen opens. Otherwise the time clock becomes the
            // root, a stored kiosk session is resumed, the location check runs, and any
            // notification extras in the launch intent are followed.
            if (_employeeService.User == null)
            {
                ShowLogin(false);
            }
            else
            {
                SetRoot(_mainNavMenu.FindItem(Resource.Id.opt_timeclock));
                CheckIsInKioskMode();
                CheckPermissionStatus(_employeeService.User);
                ProceedToNotifications(Intent);
            }
        }

        /// <summary>
        /// Runs after the drawer is opened from the menu button. It looks up the announcement label
        /// and button each time and detaches the earlier button's listener, so reopening doesn't
        /// leave old handlers attached. When the service says the announcement can't be viewed,
        /// both views are hidden; otherwise the button opens the store URL the service returns.
        /// </summary>
        private void MenuAnimationFinished()
        {
            _announcementButton?.SetOnClickListener(null);

            var textAnnouncement = FindViewById<TextView>(Resource.Id.text_announcement);
            _announcementButton = FindViewById<Button>(Resource.Id.button_announcement);
            
            if (textAnnouncement != null && _announcementButton != null)
            {
                if(!_announcementService.CanViewAnnouncement())
                {
                    textAnnouncement.Visibility = ViewStates.Gone;
                    _announcementButton.Visibility = ViewStates.Gone;
                    return;
                }

                textAnnouncement.Visibility = ViewStates.Visible;
                _announcementButton.Visibility = ViewStates.Visible;
                _announcementButton.SetOnClickListener(new OnClickListener(async v =>
                {
                    await Launcher.OpenAsync(new Uri(_announcementService.GetStoreUrl()));
                }));
            }
        }

        /// <summary>
        /// Shows a long toast when any requested notification permission was refused, posted with
        /// RunOnUiThread. An empty result does nothing.
        /// </summary>
        private void RequestPostNotificationPermissionCallback(
            object sender, Dictionary<string, bool> results)
        {
            if (!results.IsNullOrEmpty())
            {
                if (results.Any(a => a.Value == false))
                {
                    RunOnUiThread(() =>
                    {
                        Android.Widget.Toast.MakeText(
                                this,
                                LocalizedStrings.VelraNiaNeedsPermissionToShowYouNotifications,
                                ToastLength.Long)
                            .Show();
                    });
                }
            }
        }

        /// <summary>
        /// Result of the permission request raised after a forced clock-out. The local forced
        /// clock-out notification is sent only when every permission was granted. An empty result
        /// or any refusal falls through to a long toast carrying the same message.
        /// </summary>
        private void OnMultiplePermissionCallback(object sender, Dictionary<string, bool> results)
        {
            if (!results.IsNullOrEmpty())
            {
                if (results.All(a => a.Value == true))
                {
                    RunOnUiThread(()=>
                    {
                        _notificationService.SendLocalForcedClockOutNotification(
                            LocalizedStrings.YourEmployerHasSetRequirementsForKeepingLocationPermissions);
                    });

                    return;
                }
            }

            RunOnUiThread(() =>
            {
                Android.Widget.Toast.MakeText(this,
                        LocalizedStrings
                            .YourEmployerHasSetRequirementsForKeepingLocationPermissions,
                        ToastLength.Long)
                    .Show();
            });
        }

        /// <summary>
        /// Acts only when the employee's permissions require both background location and location
        /// services. The employee's time clock state must also be a clock event of type
        /// ForceClockOut or AutomaticClockOut that came from this device. Then, if fine or
        /// background location is denied, the rest of the work moves off the UI thread.
        /// </summary>
        private void CheckPermissionStatus(Employee employee)
        {
            // Held as bytes so they compare directly with the clock event's EventType through
            // Contains.
            var forceClockOut = new List<byte>()
            {
                (byte) ClockEventType.ForceClockOut, (byte) ClockEventType.AutomaticClockOut
            };

            if (employee != null && employee.Permissions != null &&
                employee.Permissions.LocationInBackground && employee.Permissions.LocationServicesRequired)
            {
                var contextState = _timeClock[employee.EmployeeId];
                var clockEventEmployeeState = contextState as ClockEventEmployeeState;

                if (clockEventEmployeeState != null &&
                    forceClockOut.Contains(clockEventEmployeeState.ClockEvent.EventType) &&
                    clockEventEmployeeState.ClockEvent.IsFromThisDevice)
                {
                    var permission = new string[]
                    {
                        "android.permission.ACCESS_FINE_LOCATION",
                        "android.permission.ACCESS_BACKGROUND_LOCATION"
                    };

                    var deniedPermissions =
                        PermissionHelper.FilterForDeniedSelfCheckPermissions(this, permission);

                    if (!deniedPermissions.IsNullOrEmpty())
                    {
                        // Clocks the employee out and posts a ForceClockedOutMessage giving the
                        // location-permission reason. It then asks for a still-denied notification
                        // permission, whose callback sends the notification or shows a toast; when
                        // notifications are already allowed, it sends the local notification
                        // directly. Failures go to the reporting service and are not rethrown.
                        Task.Run(async () =>
                        {
                            try
                            {
                                await _timeClock.ClockOut(clockEventEmployeeState);
                                var forcedClockedOutMsg = new ForceClockedOutMessage(
                                    this,
                                    ForceClockedOutMessage.ReasonLocationPermissionsChanged,
                                    _employeeService.User.EmployeeId,
                                    clockEventEmployeeState.ClockEvent.ClockEventId);
                                _applicationMessageDispatcher.Post(forcedClockedOutMsg);

                                var deniedNotificationPermissions =
                                    PermissionHelper.FilterForDeniedSelfCheckPermissions(
                                        this, new[] { "android.permission.POST_NOTIFICATIONS" });

                                if (!deniedNotificationPermissions.IsNullOrEmpty())
                                {
                                    _multiplePermissionActivityResultLauncher.Launch(
                                        deniedNotificationPermissions.ToArray());
                                }
                                else
                                {
                                    _notificationService.SendLocalForcedClockOutNotification(
                                        LocalizedStrings
                                            .YourEmployerHasSetRequirementsForKeepingLocationPermissions);
                                }
                            }
                            catch (Exception e)
                            {
                                _reportingService.HandledException(e);
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Reopens kiosk mode when the stored flag says it was active. The kiosk activity starts
        /// only if KioskRole equals 1 and the user has a non-blank kiosk PIN. Otherwise the flag is
        /// cleared, so later launches skip this check.
        /// </summary>
        private void CheckIsInKioskMode()
        {
            if (_keyValueStore.GetBoolean("IsInKioskMode", false))
            {
                const byte onlyAllow = 1;

                if (onlyAllow.Equals(_employeeService.Permissions.KioskRole)
                    && !string.IsNullOrWhiteSpace(_employeeService.User.KioskPin))
                {
                    var intent = KioskActivity.CreateIntent(this, false, new KioskAdminModel(
                        _employeeService.User, _employeeService.Permissions));

                    StartActivity(intent);
                }
                else
                {
                    _keyValueStore.Set("IsInKioskMode", false);
                }
            }
        }

        /// <summary>
        /// Exported to Java under the given name so it can be invoked from outside managed code; it
        /// installs the time clock as root.
        /// </summary>
        [Export("bgLT")]
        public void LoginForUITest(int menu)
        {
            SetRoot(_mainNavMenu.FindItem(Resource.Id.opt_timeclock));
        }

        /// <summary>
        /// With SingleTask, later launches arrive here. A link-login token that starts login stops
        /// everything else, as in OnCreate. Otherwise the intent gets the same kiosk, location and
        /// notification handling as at startup.
        /// </summary>
        protected override void OnNewIntent (Intent intent)
        {
            base.OnNewIntent (intent);
            
            _synchronizer.RefreshPermissionStatus();
            
            var setToRootFromScheduleClockIn =
                intent.GetBooleanExtra(SetToRootFromScheduleClockIn, false);
            
            if (ProceedWithAuthToken(intent))
            {
                return;
            }

            CheckIsInKioskMode();
            CheckPermissionStatus(_employeeService.User);
            ProceedToNotifications(intent);

            // Clearing the current root first makes SetRoot skip its same-item shortcut and pop
            // the whole stack, and a null item selects the time clock.
            if (setToRootFromScheduleClockIn)
            {
                _currentMenuRoot = null;
                SetRoot(null);
            }
        }

        /// <summary>
        /// Follows a tapped push notification using the intent extras. A reportingProperty extra is
        /// logged as an event with its type. An associationType extra opens the related customer or
        /// job details, passing the comment id when one is given. A notificationType of LeftJob
        /// roots the time clock instead. Both navigation branches are skipped while kiosk mode is
        /// stored as active.
        /// </summary>
        private void ProceedToNotifications(Intent intent)
        {
            var extras = intent?.Extras;
            if (extras == null)
            {
                return;
            }

            if (extras.ContainsKey("reportingProperty"))
            {
                if (_reportingService != null)
                {
                    var notificationType = extras.GetString("reportingProperty");
                    _reportingService.Event("User Selected a Push Notification",
                        new Dictionary<string, string>()
                        {
                            { "Type", notificationType }
                        });
                }
            }

            if (extras.ContainsKey("associationType")
                && !_keyValueStore.GetBoolean("IsInKioskMode", false))
            {
                // Runs on a background task: new comments are synced first so the referenced
                // comment can be loaded. The commentId and associationId strings must be numeric,
                // since Convert.ToInt32 throws on anything else. The associationType must match
                // exactly, case included.
                Task.Run(async () =>
                {
                    await _synchronizer.SyncNewComments();
                    var parentType = extras.GetString("associationType");
                    Comment comment = null;

                        if (extras.ContainsKey("commentId") &&
                            !string.IsNullOrWhiteSpace(extras.GetString("commentId")))
                    {
                        var commentId = Convert.ToInt32(
                                extras.GetString("commentId"));
                        comment = await _commentService.GetComment(commentId);
                    }

                    if (parentType == "Customer")
                    {
                        var customerId = Convert.ToInt32(
                                extras.GetString("associationId"));
                        var customerParam = new CustomerDetailsViewParam(customerId, commentId: comment?.CommentId);
                        var customerDetailsFragment =
                                _viewFactory.GetView<ICustomerDetails>(customerParam) as CustomerDetailsFragment;
                        NavigationHelper.Push(
                            customerDetailsFragment,
                            "customer_details", LocalizedStrings.CustomerDetails);
                    }
                    else if (parentType == "Job")
                    {
                        var jobId = Convert.ToInt32(
                            extras.GetString("associationId"));
                        var job = _jobService.GetJob(jobId);
                        // Selecting a task in these job details clocks the user into this job with
                        // that task.
                        var jobDetailsViewParams = new JobDetailsViewParams(job, commentId: comment?.CommentId)
                        {
                            TaskSelected = async (selectedTask) =>
                            {
                                await ClockIn(job, selectedTask);
                            }
                        };
                        var jobDetailsIndexFragment =
                                _viewFactory.GetView<IJobDetailsIndexView>(jobDetailsViewParams) as JobDetailsIndexFragment;
                        NavigationHelper.Push(
                            jobDetailsIndexFragment,
                            "job_details", string.Empty);
                    }
                    else if (parentType == "Quote")
                    {
                        if (Guid.TryParse(
                            extras.GetString("associationGuid"),
                            out var quoteId))
                        {
                        }
                    }
                    else if (parentType == "Invoice")
                    {
                        if (Guid.TryParse(extras.GetString("associationGuid"),
                            out var invoiceId))
                        {
                        }
                    }
                });
            }
            else if (extras.ContainsKey("notificationType")
                     && !_keyValueStore.GetBoolean("IsInKioskMode", false))
            {
                if (extras.GetString("notificationType") == "LeftJob")
                {
                    SetRoot(_mainNavMenu.FindItem(Resource.Id.opt_timeclock));
                }
            }
        }
        
        /// <summary>
        /// Clocks the user into a job and task; unauthenticated users are ignored. If the current
        /// state is a clock event on the same job and task, an alert asks for a different choice
        /// and nothing changes. Any other existing clock event goes through the attestation
        /// responses for a switch, and a false response cancels. Errors from any step are shown as
        /// an error alert.
        /// </summary>
        private async Task ClockIn(Job currentJob, TaskCode selectedTask)
        {
            try
            {
                var user = _getUser();
                if(user.IsAuthenticated)
                {
                    var currentState = _timeClock.CurrentContext[user.EmployeeId];
                    var clockEventEmpState = currentState as ClockEventEmployeeState;
                    
                    if(clockEventEmpState != null)
                    {
                        if(clockEventEmpState.ClockEvent.JobId == currentJob.JobId
                           && clockEventEmpState.ClockEvent.TaskId == selectedTask.TaskId)
                        {
                            // Posted through CrossCurrentActivity's current activity; if none is
                            // set, no alert appears.
                            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity?.RunOnUiThread(() =>
                            {
                                ShowAlreadyClockedIntoJobAndTaskAlert();
                            });
                            
                            return;
                        }
                        
                        bool proceed = await _attestationHelper.GetResponsesForSwitch(clockEventEmpState.ClockEvent, currentJob.JobId);
                        if (!proceed) 
                        {
                            return;
                        }
                    }
                    
                    await _timeClock.ClockIn(user.EmployeeId, currentJob, selectedTask, CSClockEventType.Mobile);
                }
            }
            catch ( Exception unhandledException )
            {
                Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity?.RunOnUiThread(() =>
                {
                    ShowErrorAlert(this, unhandledException);
                });
            }

            void ShowErrorAlert(Context context, Exception e)
            {
                var alert = Common.Dialogs.SimpleAlert(
                    context, LocalizedStrings.Error, e.Message);
                alert.Show();
            }

            void ShowAlreadyClockedIntoJobAndTaskAlert()
            {
                var alert = Common.Dialogs.SimpleAlert(
                    this,
                    LocalizedStrings.SwitchJobOrTask,
                    LocalizedStrings.YouAreAlreadyClockedInToTheSelectedJobAndTaskPleaseSelectADifferentJobOrTaskAfterPressingTheButtonToSwitch);
                alert.Show();
            }
        }
        
        /// <summary>
        /// Reinflates the drawer menu from XML on the UI thread and wires the sync item's badge.
        /// Clearing first avoids duplicated items when the employee stream fires again. A missing
        /// view, sync item or badge ends the setup quietly.
        /// </summary>
        private void SetUpNavigationMenu()
        {
            RunOnUiThread(() =>
            {
                var navigationView = FindViewById<NavigationView>(
                    Resource.Id.navigation_view);
                if (navigationView == null)
                {
                    return;
                }

                _mainNavMenu = navigationView.Menu;

                _mainNavMenu.Clear();
                MenuInflater.Inflate(Resource.Menu.main_nav_menu, _mainNavMenu);

                if (_mainNavMenu == null)
                {
                    return;
                }

                var syncNavMenu = _mainNavMenu.FindItem(Resource.Id.opt_sync);
                if (syncNavMenu == null)
                {
                    return;
                }

                var syncBadge = (TextView)syncNavMenu.ActionView;
                if (syncBadge == null)
                {
                    return;
                }

                // The badge shows the number of queued clock events and hides at zero: 3 queued
                // events show "3", none hides it.
                _syncQueueSub = _synchronizer.SyncQueueEvent.Subscribe(stream =>
                {
                    var count = stream.ClockEvents.Count();
                    RunOnUiThread(() =>
                    {
                        syncBadge.Visibility = count > 0 ? ViewStates.Visible : ViewStates.Gone;
                        syncBadge.Text = count.ToString();
                        navigationView.Invalidate();
                    });
                });
            });
        }

        /// <summary>
        /// Sets localized titles and removes items the employee's permissions don't allow, then
        /// restyles every remaining title. A null employee does nothing; a null permissions object
        /// hides every optional item.
        /// </summary>
        private void RemoveRestrictedMenus(Employee emp)
        {
            if (emp == null)
            {
                return;
            }

            var permission = emp.Permissions;
            var shouldShowWhosWorkingNow = permission?.ViewWhosWorking ?? false;
            var shouldShowCrewClock = permission?.MobileCrewManage ?? false;
            var shouldShowKiosk = permission?.KioskRole == EmployeePermission.KioskRoleAdmin;
            var shouldShowTimeOff = permission?.UsesTimeOff ?? false;
            var shouldShowQuote = permission?.ViewQuotes ?? false;
            // Invoices need both the permission and the Invoicing feature flag.
            var shouldShowInvoice =
                (permission?.ViewInvoices ?? false) && _featureSet.IsEnabled(Mobile.Core.Features.Invoicing);

            // Titles come from localized strings in code rather than from the XML, and group
            // headers are uppercased.
            var idsToString = new Dictionary<int, string>()
            {
                {Resource.Id.opt_clock_group, LocalizedStrings.Clock.ToUpper()},
                {Resource.Id.opt_timeclock, LocalizedStrings.TimeClock},
                {Resource.Id.opt_crewClock, LocalizedStrings.CrewClock},
                {Resource.Id.opt_kioskClock, LocalizedStrings.KioskClock},
                {Resource.Id.opt_map_group, LocalizedStrings.Map.ToUpper()},
                {Resource.Id.opt_whosworkingnow, LocalizedStrings.WhosWorkingNow},
                {Resource.Id.opt_schedule_group, LocalizedStrings.Calendar.ToUpper()},
                {Resource.Id.opt_timeSheets, LocalizedStrings.Timesheets},
                {Resource.Id.opt_schedule, LocalizedStrings.Schedule},
                {Resource.Id.opt_timeoffs, LocalizedStrings.TimeOff},
                {Resource.Id.opt_work_group, LocalizedStrings.Work.ToUpper()},
                {Resource.Id.opt_quote, LocalizedStrings.Quotes},
                {Resource.Id.opt_invoice, LocalizedStrings.Invoices},
                {Resource.Id.opt_more_group, LocalizedStrings.Settings.ToUpper()},
                {Resource.Id.opt_notification, LocalizedStrings.Notifications},
                {Resource.Id.opt_sync, LocalizedStrings.Sync},
                {Resource.Id.opt_contact_us, LocalizedStrings.ContactUs},
                {Resource.Id.opt_settings, LocalizedStrings.Settings},
            };

            var groupItemArray = new HashSet<int>()
            {
                Resource.Id.opt_map_group,
                Resource.Id.opt_clock_group,
                Resource.Id.opt_schedule_group,
                Resource.Id.opt_work_group,
                Resource.Id.opt_more_group
            };

            RunOnUiThread(() =>
            {
                var navigationView = FindViewById<NavigationView>(Resource.Id.navigation_view);

                if (navigationView == null)
                    return;

                var menu = navigationView?.Menu;
                foreach (var value in idsToString)
                {
                    var item = menu.FindItem(value.Key);

                    if (item == null)
                        continue;

                    item.SetTitle(value.Value);
                }

                if (!shouldShowWhosWorkingNow)
                {
                    menu.RemoveItem(Resource.Id.opt_map_group);
                    menu.RemoveItem(Resource.Id.opt_whosworkingnow);
                }

                if (!shouldShowCrewClock)
                {
                    menu.RemoveItem(Resource.Id.opt_crewClock);
                }

                if (!shouldShowKiosk)
                {
                    menu.RemoveItem(Resource.Id.opt_kioskClock);
                }

                if (!shouldShowTimeOff)
                {
                    menu.RemoveItem(Resource.Id.opt_timeoffs);
                }

                // The Work header is removed only when neither of its items is shown. If quotes
                // are allowed but the invoicing feature is off, the invoice item goes while the
                // header and quotes stay.
                if (!shouldShowQuote && !shouldShowInvoice)
                {
                    menu.RemoveItem(Resource.Id.opt_work_group);
                }

                if (!shouldShowQuote)
                {
                    menu.RemoveItem(Resource.Id.opt_quote);
                }

                if (!shouldShowInvoice)
                {
                    menu.RemoveItem(Resource.Id.opt_invoice);
                }

                // Clearing the tint keeps the icons in their own colors.
                navigationView.ItemIconTintList = null;

                //styles mimic what was set from the XML design file
                var iconPadding = Common.Utils.GetResourceDimensionPixelSize(this, Resource.Dimension.icon_padding);
                var paddingSpan = new LeadingMarginSpanStandard(iconPadding);

                var iconSize = Common.Utils.GetResourceDimensionPixelSize(this, Resource.Dimension.menu_item_size);

                var color = Common.Utils.GetResourceColor(this, Resource.Color.labelGrey);
                var groupHeaderColorSpan = new ForegroundColorSpan(color);

                var labelColor = Common.Utils.GetResourceColor(this, Resource.Color.saffron);
                var labelColorSpan = new ForegroundColorSpan(labelColor);

                var styleSpan = new StyleSpan(TypefaceStyle.Bold);

                // Every title gets the menu item size. Group headers are grey and bold; other
                // items are indented by the icon padding and colored saffron. Titles are rebuilt
                // from their plain text, so earlier spans are dropped and this can run repeatedly.
                for (var i = 0; i < menu.Size(); i++)
                {
                    var item = menu.GetItem(i);
                    var title = new SpannableString(item.TitleFormatted.ToString());
                    title.SetSpan(new AbsoluteSizeSpan(iconSize), 0, title.Length(), SpanTypes.ExclusiveInclusive);

                    if (groupItemArray.Contains(item.ItemId))
                    {
                        title.SetSpan(groupHeaderColorSpan, 0, title.Length(), SpanTypes.ExclusiveInclusive);
                        title.SetSpan(styleSpan, 0, title.Length(), SpanTypes.ExclusiveInclusive);
                    }
                    else
                    {
                        title.SetSpan(paddingSpan, 0, title.Length(), SpanTypes.ExclusiveInclusive);
                        title.SetSpan(labelColorSpan, 0, title.Length(), SpanTypes.ExclusiveInclusive);
                    }

                    item.SetTitle(title);
                }

                // Reapplies the notification dot, since the restyling loop just replaced the
                // notification title with plain styled text.
                SetNotificationState(_keyValueStore.GetBoolean("HasNewNotification", false));

                _mainNavMenu = menu; //to prevent cached resource exception
            });
        }

        /// <summary>
        /// Returns true only when it has started LoginActivity with a link token because nobody is
        /// logged in; callers then stop. A token while a user is logged in shows a toast and
        /// returns false, and so does an intent with no token (false, no toast).
        /// </summary>
        private bool ProceedWithAuthToken(Intent intent)
        {
            var token = intent.GetStringExtra(AuthTokenKey);
            if (!string.IsNullOrEmpty(token) && _employeeService.User == null)
            {
                var loginIntent = LoginActivity.CreateIntent(this, token);
                StartActivityForResult(loginIntent, LoginResultCode);
                return true;
            }
            
            if(!string.IsNullOrEmpty(token))
            {
                Android.Widget.Toast.MakeText(this, LocalizedStrings.AUserIsAlreadyLoggedIn, ToastLength.Long).Show();
            }
            
            return false;
        }
        
        /// <summary>
        /// Forwards results to the permissions plugin one at a time. The semaphore makes
        /// overlapping callbacks wait, and the finally block releases it even when forwarding
        /// throws.
        /// </summary>
        public override async void OnRequestPermissionsResult(int requestCode,
            string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            
            try
            {
                await _lock.WaitAsync();
                Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(
                    requestCode, permissions, grantResults);
            }
            finally
            {
                _lock.Release();
            }
        }

        /// <summary>
        /// Notifies the app object, checks the installed version, refreshes the notification dot,
        /// runs any pending pop, and may show the feedback dialog to a logged-in user. The version
        /// check is not awaited, so the rest runs while it is pending.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            App.Instance.OnResume();

            DoRestoreVersionCheck();
            SetNotificationState(_keyValueStore.GetBoolean("HasNewNotification", false));
            NavigationHelper.PopIfPending();

            if (_employeeService.User != null && App.FeedbackService.ShouldAskFeedback())
            {
                new FeedbackScoreFragment().Show(SupportFragmentManager, "feedback_score");
            }
        }

        /// <summary>
        /// Tells the app object it is going to sleep, the counterpart of the OnResume call.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            App.Instance.OnSleep();
        }

        /// <summary>
        /// Routes results by request code. A kiosk result of Ok with the show-login extra opens
        /// login, and a login result of Ok installs the time clock root. A picked file goes through
        /// a resolver chosen for the returned URI and is handed to the file selection callbacks; a
        /// cancel is reported too, while other result codes from the picker notify nobody.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            switch (requestCode)
            {
                case KioskRequestCode:
                {
                    if (resultCode == Result.Ok)
                    {
                        var showLogin = data.GetBooleanExtra(ShowLoginKey, false);

                        if (showLogin)
                        {
                            ShowLogin(false);
                        }
                    }

                    break;
                }
                case LoginResultCode:
                {
                    if (resultCode == Result.Ok)
                    {
                        SetRoot(_mainNavMenu.FindItem(Resource.Id.opt_timeclock));
                    }

                    break;
                }
                case FileSelector.FILE_PICK_RC:
                    {
                        if (resultCode == Result.Ok)
                        {
                            var resolverFactory = new FileResolverFactory();
                            // The resolver is disposed once the file result is built and the
                            // callback has run.
                            using (var fileResolver = resolverFactory.GetFileResolver(data.Data, _storageUtils))
                            {
                                FileSelectionResult fileResult = fileResolver.GetFile();
                                _fileSelectorCallbacks.InvokeFileSelected(this, new FileSelectedEventArgs(fileResult));
                            }
                        }
                        else if (resultCode == Result.Canceled)
                        {
                            _fileSelectorCallbacks.InvokeFileSelectCanceled(this);
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Locks the drawer shut, hides the action bar, pops the stack to root and clears the
        /// current root, so the SetRoot after a successful login starts clean. The expired flag is
        /// passed to LoginActivity unchanged.
        /// </summary>
        public void ShowLogin(bool expired)
        {
            
            RunOnUiThread(() =>
            {
                _drawer?.SetDrawerLockMode(DrawerLayout.LockModeLockedClosed);
                SupportActionBar.Hide();
                NavigationHelper.PopToRoot(true, this);
                _currentMenuRoot = null;
                var intent = LoginActivity.CreateIntent(this, expired);
                StartActivityForResult(intent, LoginResultCode);
            });
        }

        /// <summary>
        /// Releases the drawer, toolbar and menu wrappers, unregisters the back-press callback and
        /// the back stack listener, and ends both subscriptions.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            _drawerToggle.Dispose();
            _drawerToggle = null;

            _drawer.Dispose();
            _drawer = null;
            
            _onBackPressedCallBackAction?.Remove();

            MainToolbar.SetNavigationOnClickListener(null);
            MainToolbar.Dispose();
            MainToolbar = null;

            SupportFragmentManager.RemoveOnBackStackChangedListener(this);
            SupportFragmentManager.Dispose();

            _employeeSub?.Dispose();
            _employeeSub = null;

            _syncQueueSub?.Dispose();
            _syncQueueSub = null;

            _mainNavMenu?.Dispose();
            _mainNavMenu = null;
        }

        #endregion

        #region MainActivity Methods

        /// <summary>
        /// The kiosk item starts a separate activity; any other item becomes the new root.
        /// Returning true tells the NavigationView to show the item as selected.
        /// </summary>
        bool NavigationView.IOnNavigationItemSelectedListener.OnNavigationItemSelected(IMenuItem menuItem)
        {
            if (menuItem.ItemId == Resource.Id.opt_kioskClock)
            {
                BeginKiosk();
            }
            else
            {
                SetRoot(menuItem);
            }

            return true;
        }

        /// <summary>
        /// Started for a result, so OnActivityResult can open login when the kiosk asks for it.
        /// </summary>
        public void BeginKiosk()
        {
            _drawer?.CloseDrawers();
            var intent = KioskActivity.CreateIntent(this, true, new KioskAdminModel(
                _employeeService.User, _employeeService.Permissions));
            StartActivityForResult(intent, KioskRequestCode);
        }

        #region BackButtonHandling

        /// <summary>
        /// Entry point for the toolbar's navigation button.
        /// </summary>
        private void HandleBackNav()
        {
            _menuPressed = true;
            this.MainBackPressed();
        }

        /// <summary>
        /// A BackPressListener subscriber takes the press instead of the default handling, and the
        /// menu flag is reset so a later system back isn't treated as a menu tap. The subscriber
        /// can continue through BackNavInterceptor.
        /// </summary>
        public void MainBackPressed()
        {
            if (_backPressSub.HasObservers)
            {
                _backPressSub.OnNext(true);
                _menuPressed = false;
                return;
            }

            HandleBackPressed();
        }

        /// <summary>
        /// At root level (one back stack entry) the checks run in order. An open drawer closes, and
        /// a menu tap opens the drawer. A second back within 2 seconds closes all of the app's
        /// activities, while the first press on the time clock arms that with a toast. Any other
        /// root returns to the time clock. Deeper stacks pop one entry and show the main toolbar
        /// again; an empty stack does nothing. So on Schedule, back goes to the time clock, then
        /// two quick presses exit.
        /// </summary>
        void HandleBackPressed()
        {
            if (SupportFragmentManager.BackStackEntryCount == 1)
            {
                if (_drawer.IsDrawerOpen(GravityCompat.Start))
                {
                    _drawer.CloseDrawers();
                    return;
                }

                if (_menuPressed)
                {
                    _drawer.OpenDrawer(GravityCompat.Start);
                    _menuPressed = false;
                    MenuAnimationFinished();
                    return;
                }

                if (_doubleBackPress)
                {
                    FinishAffinity();
                }

                if (_currentMenuRoot.ItemId == Resource.Id.opt_timeclock)
                {
                    _doubleBackPress = true;
                    
                    Android.Widget.Toast.MakeText(this, LocalizedStrings.PressBackAgainToExitApp, ToastLength.Short).Show();

                    var mainHandler = new Handler(Looper.MainLooper);
                    // The flag resets after 2000 ms on the main looper, so a late second press
                    // just re-arms the prompt.
                    mainHandler.PostDelayed(() => { _doubleBackPress = false; }, 2000);
                    return;
                }

                SetRoot(_mainNavMenu.FindItem(Resource.Id.opt_timeclock));
            }
            else if (SupportFragmentManager.BackStackEntryCount != 0)
            {
                NavigationHelper.Pop();
                MainToolbar.Visibility = ViewStates.Visible;
            }
        }

        #endregion

        /// <summary>
        /// Installs a menu item's fragment as the single root, on the UI thread. On first launch it
        /// instead shows the location sign-in prompt with the drawer locked and returns; that path
        /// expects the current user to be an AuthenticatedUser. Selecting the current root again
        /// does nothing, and a null item means the time clock.
        /// </summary>
        public void SetRoot(IMenuItem menuItem = null)
        {
            RunOnUiThread(() =>
            {
                _drawer?.CloseDrawers();

                // Until HasLaunchedOnce is stored as true, every call lands on the prompt.
                var isFirstLaunch = !_keyValueStore.GetBoolean("HasLaunchedOnce", false); ;

                if (isFirstLaunch)
                {
                    SupportActionBar.Hide();
                    _drawer?.SetDrawerLockMode(DrawerLayout.LockModeLockedClosed);
                    var user = _getUser() as AuthenticatedUser;
                    var param = new UI.SignInPrompt.SignInPromptParams()
                    {
                        PromptType = UI.SignInPrompt.PromptType.Location,
                        IsGPSTrakEnabled = user.Permissions.GpsTrakEnabled,
                        IsLocationRequired = user.Permissions.LocationServicesRequired
                    };
                    var fragment = _viewFactory.GetView<UI.SignInPrompt.ISignInPromptView>(param) as Fragment;
                    // The prompt replaces the container without a back stack entry, tagged so a
                    // later SetRoot can find and remove it.
                    SupportFragmentManager.BeginTransaction().Replace(Resource.Id.container_view, fragment, "permission_details").Commit();
                    return;
                }

                _drawer?.SetDrawerLockMode(DrawerLayout.LockModeUnlocked);
                SupportActionBar.Show();

                if (_currentMenuRoot != null && menuItem?.ItemId == _currentMenuRoot.ItemId)
                {
                    return;
                }

                if (_currentMenuRoot == null)
                {
                    NavigationHelper.PopToRoot(true, this);
                }

                // if we happened to arrived here through the kiosk, login form might be the last backstack item
                var loginFragment = SupportFragmentManager.FindFragmentByTag("Login");
                if (loginFragment != null)
                {
                    SupportFragmentManager.BeginTransaction().Remove(loginFragment).CommitNow();
                }

                var permissionDetailsFragment = SupportFragmentManager.FindFragmentByTag(
                    "permission_details");

                if (permissionDetailsFragment != null)
                {
                    SupportFragmentManager.BeginTransaction().Remove(permissionDetailsFragment).CommitNow();
                }

                if (SupportFragmentManager.BackStackEntryCount > 0 && _currentMenuRoot != null)
                {
                    // Pops back to the entry named with the current root's title, the same name it
                    // was added under.
                    NavigationHelper.PopTo(GetTitle(_currentMenuRoot));
                }

                // Flushes the queued pops so the replacement below applies to the settled stack.
                SupportFragmentManager.ExecutePendingTransactions();

                var fragments =
                    menuItem == null ? GetFragmentForType(Resource.Id.opt_timeclock) : GetFragmentForType(menuItem.ItemId);
                if (menuItem == null)
                {
                    menuItem = _mainNavMenu.FindItem(Resource.Id.opt_timeclock);
                }

                // The fragment's tag and back stack name are both the item's stripped title.
                // OnBackStackChanged shows that name as the title, and the next SetRoot pops back
                // to it. Choosing Schedule, for example, puts the schedule fragment in the
                // container under the name from the Schedule item's title.
                SupportFragmentManager.BeginTransaction().SetTransition((int)FragmentTransit.FragmentOpen)
                    .Replace(Resource.Id.container_view, fragments, GetTitle(menuItem)).AddToBackStack(GetTitle(menuItem))
                    .Commit();
                _currentMenuRoot = menuItem;
            });
        }

        /// <summary>
        /// Persists the flag and redraws the notification item. With a new notification, the
        /// hamburger dot shows and the title gets a styled dot prefix, but only at root level (back
        /// stack count 0 or 1); deeper in the stack nothing changes. Without one, the dot hides and
        /// the plain title returns.
        /// </summary>
        public void SetNotificationState(bool hasNewNotification)
        {
            _keyValueStore.Set("HasNewNotification", hasNewNotification);
            RunOnUiThread(() =>
            {
                if (_mainNavMenu != null)
                {
                    var notificationItem = _mainNavMenu.FindItem(Resource.Id.opt_notification);

                    var notificationLabel = LocalizedStrings.Notifications;

                    var iconPadding = Common.Utils.GetResourceDimensionPixelSize(this, Resource.Dimension.icon_padding);
                    var iconSize = Common.Utils.GetResourceDimensionPixelSize(this, Resource.Dimension.menu_item_size);
                    var labelColor = Common.Utils.GetResourceColor(this, Resource.Color.saffron);
                    var labelColorSpan = new ForegroundColorSpan(labelColor);

                    if (hasNewNotification)
                    {
                        var isNotificationThereAlready = SupportFragmentManager.BackStackEntryCount > 1;

                        if (!isNotificationThereAlready)
                        {
                            ToggleHamburgerNotificationDot(true);

                            var dot = Resources.GetString(Resource.String.notification_dot);
                            var itemTitle = new SpannableString(dot + notificationLabel);
                            var customTypeface = ResourcesCompat.GetFont(this, Resource.Font.tahoma_bold);

                            var notificationDotFontSize =
                                Common.Utils.GetResourceDimensionPixelSize(this, Resource.Dimension.menu_notification_dot);
                            var color = Common.Utils.GetResourceColor(this, Resource.Color.clockedOutRed);

                            // The dot gets its own font, size and red color. The whole title's
                            // leading margin shrinks by the dot size so the label lines up with
                            // the other items: an icon padding of 40 px and a dot size of 12 px
                            // give a margin of 28 px.
                            itemTitle.SetSpan(new CustomTypefaceSpan(customTypeface), 0, dot.Length, SpanTypes.ExclusiveExclusive);
                            itemTitle.SetSpan(new AbsoluteSizeSpan(notificationDotFontSize), 0, dot.Length, SpanTypes.ExclusiveExclusive);
                            itemTitle.SetSpan(new ForegroundColorSpan(color), 0, dot.Length, SpanTypes.ExclusiveExclusive);
                            itemTitle.SetSpan(new LeadingMarginSpanStandard(iconPadding - notificationDotFontSize), 0,
                                itemTitle.Length(), SpanTypes.ExclusiveExclusive);
                            itemTitle.SetSpan(new AbsoluteSizeSpan(iconSize), 0, itemTitle.Length(), SpanTypes.ExclusiveExclusive);
                            itemTitle.SetSpan(labelColorSpan, dot.Length, itemTitle.Length(), SpanTypes.ExclusiveExclusive);
                            notificationItem.SetTitle(itemTitle);
                        }
                    }
                    else
                    {
                        ToggleHamburgerNotificationDot(false);

                        var itemTitle = new SpannableString(notificationLabel);
                        itemTitle.SetSpan(new LeadingMarginSpanStandard(iconPadding), 0, itemTitle.Length(), SpanTypes.ExclusiveExclusive);
                        itemTitle.SetSpan(new AbsoluteSizeSpan(iconSize), 0, itemTitle.Length(), SpanTypes.ExclusiveExclusive);
                        itemTitle.SetSpan(labelColorSpan, 0, itemTitle.Length(), SpanTypes.ExclusiveExclusive);
                        notificationItem.SetTitle(itemTitle);
                    }
                }
            });
        }

        /// <summary>
        /// Shows or hides the dot view inside the app bar, always on the UI thread.
        /// </summary>
        private void ToggleHamburgerNotificationDot(bool show)
        {
            RunOnUiThread(() =>
            {
                var dot = _appBarLayout.FindViewById<TextView>(Resource.Id.imageview_dot);
                dot.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
            });
        }
        /// <summary>
        /// Maps a drawer item id to a new root fragment; some come from the view factory and others
        /// are constructed directly. Ids not listed, group headers included, throw
        /// ArgumentException.
        /// </summary>
        private Fragment GetFragmentForType(int resourceId)
        {
            switch (resourceId)
            {
                case Resource.Id.opt_timeclock:
                    return _viewFactory.GetView<ITimeContainerView>() as TimeContainerFragment;
                case Resource.Id.opt_crewClock:
                    return _viewFactory.GetView<ICrewClockIndexView>() as CrewClockIndexFragment;
                case Resource.Id.opt_kioskClock:
                    return new KioskEntryFragment();
                case Resource.Id.opt_whosworkingnow:
                    return new WhosWorkingNowIndexFragment();
                case Resource.Id.opt_timeSheets:
                    return new TimeSheetsIndexFragment();
                case Resource.Id.opt_schedule:
                    return new ScheduleIndexFragment();
                case Resource.Id.opt_timeoffs:
                    return new TimeOffIndexFragment();
                case Resource.Id.opt_quote:
                    return _viewFactory.GetView<IQuoteMainView>() as QuoteMainFragment;
                case Resource.Id.opt_invoice:
                    return null;
                case Resource.Id.opt_notification:
                    return _viewFactory.GetView<INotificationView>() as NotificationIndexFragment;
                case Resource.Id.opt_sync:
                    return _viewFactory.GetView<ISyncView>() as SyncViewFragment;
                case Resource.Id.opt_contact_us:
                    return _viewFactory.GetView<ISupportIndexView>() as SupportIndexFragment;
                case Resource.Id.opt_settings:
                    return new SettingsIndexFragment();
                default:
                    throw new ArgumentException("Unknown menu type to determine appropriate fragment.");
            }
        }

        /// <summary>
        /// Produces the tag and back stack name for a menu item. The title's plain text is trimmed,
        /// and every character outside U+0020–U+007F other than U+2122 is removed, so "Réglages"
        /// becomes "Rglages". The 10-second timeout bounds the regex run.
        /// </summary>
        private string GetTitle(IMenuItem menu)
        {
            var parsedTitle = Regex.Replace(
                menu.TitleFormatted.ToString().Trim(), @"[^\u0020-\u007F,\u2122]",
                string.Empty, RegexOptions.None, TimeSpan.FromSeconds(10));

            return parsedTitle;
        }
        /// <summary>
        /// Lets a screen install its own toolbar. The main one is hidden and the new one becomes
        /// the action bar. Its navigation button uses HandleBackNav unless a handler is given, and
        /// a resource id sets an up-indicator icon. RestoreToolbar undoes this.
        /// </summary>
        public void ReplaceToolbar(Toolbar toolbar, int? resourceId = null, View.IOnClickListener backClickHandler = null)
        {
            if(MainToolbar != null)
            {
                MainToolbar.Visibility = ViewStates.Gone;
            }
            
            SetSupportActionBar(toolbar);

            if (backClickHandler == null)
            {
                toolbar.SetNavigationOnClickListener(new OnClickListener(v =>
                {
                    HandleBackNav();
                }));
            }
            else
            {
                toolbar.SetNavigationOnClickListener(backClickHandler);
            }

            if (resourceId.HasValue)
            {
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetHomeAsUpIndicator(resourceId.Value);
            }
        }
        
        /// <summary>
        /// RestoreToolbar uses this to put the default navigation handler back on the main toolbar.
        /// </summary>
        public void RestoreMainToolbarNavHandler()
        {
            MainToolbar.SetNavigationOnClickListener(new OnClickListener( 
                v =>
            {
                HandleBackNav();
            }));
        }

        /// <summary>
        /// These navigation calls pass this activity to NavigationHelper.
        /// </summary>
        void IActivityNavigation.Push(AndroidX.Fragment.App.Fragment fragment, string tag, string title) => NavigationHelper.Push(fragment, tag, title, this);

        void IActivityNavigation.Pop(int count) => NavigationHelper.Pop(count, true, this);

        void IActivityNavigation.PopToRoot() => NavigationHelper.PopToRoot(false, this);
        
        /// <summary>
        /// Acts only while the main toolbar exists; after OnDestroy it is null and the call does
        /// nothing.
        /// </summary>
        public void RestoreToolbar()
        {
            if(MainToolbar != null)
            {
                SetSupportActionBar(MainToolbar);
                MainToolbar.Visibility = ViewStates.Visible;
                RestoreMainToolbarNavHandler();
            }
        }
        
        /// <summary>
        /// Finishes this instance, then starts a fresh one without a transition animation, so
        /// OnCreate runs again.
        /// </summary>
        public void RestartApp()
        {
            var intent = new Intent(this, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.NoAnimation);
            Finish();

            StartActivity(intent);
        }
        
        public Toolbar MainToolbar { get; private set; }

        /// <summary>
        /// Compares the installed version code through the version service. Recommended shows the
        /// update dialog and Required opens the locked screen; any other result leaves the app as
        /// it is.
        /// </summary>
        async Task DoRestoreVersionCheck()
        {
            var versionService = _versionServiceFactory();
            var packageInfo = this.PackageManager.GetPackageInfo(PackageName, 0);
            switch(await versionService.CompareVersionInfo(packageInfo.VersionCode))
            {
                case VersionCompareResult.Recommended:
                    VersionUpdateDialog.Show(SupportFragmentManager);
                    break;
                case VersionCompareResult.Required:
                    var intent = AppLockedActivity.GetIntent(this);
                    StartActivity(intent);
                    break;
            }
        }

        /// <summary>
        /// Keeps the toolbar in step with the stack, taking the title from the top entry's name.
        /// Above root level the hamburger becomes an up arrow and the dot hides; at root the
        /// hamburger returns and the dot follows the stored flag. An empty stack changes nothing,
        /// and SyncState redraws the icon after the switch.
        /// </summary>
        void FragmentManager.IOnBackStackChangedListener.OnBackStackChanged()
        {
            var entry = GetCurrentEntryInStack();
            if (entry == null) return;
            SupportActionBar.Title = GetToolbarTitleFromBackStackItem(entry.Name);
            var entryCount = SupportFragmentManager.BackStackEntryCount;
            if (entryCount > 1)
            {
                ToggleHamburgerNotificationDot(false);
                _drawerToggle.DrawerIndicatorEnabled = false;
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            }
            else
            {
                _drawerToggle.DrawerIndicatorEnabled = true;
                SupportActionBar.SetDisplayHomeAsUpEnabled(false);
                ToggleHamburgerNotificationDot(
                    _keyValueStore.GetBoolean("HasNewNotification", false));
            }

            _drawerToggle.SyncState();
        }

        #endregion
        
        #region Members

        /// <summary>
        /// Serializes OnRequestPermissionsResult; a count of 1 lets one result through at a time.
        /// </summary>
        readonly SemaphoreSlim _lock = new SemaphoreSlim(1);
        
        #endregion
    }
}
