/*
 * Drives a permission screen for notification or location access. The text depends on the
 * permission type and on a "HasLaunchedOnce" flag in the key-value store. The ask button requests
 * the matching permission, and grant results from both the permission service and the view pass
 * through one handler. After a notification result or a Learn More tap, the screen turns into the
 * optional location screen: the driver changes the params' permission type and runs setup again.
 * Subscriptions are made when the view is ready and released when it completes.
 */
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Permissions;
using VelraNia.Mobile.Services.Reminders;
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace VelraNia.Mobile.UI.TimeTracking.Permissions
{
    public class PermissionDetailsViewDriver : ViewDriver<IPermissionDetailsView>
    {
        private readonly IPermissionService _permissionService;
        private readonly IKeyValueStore _keyValueStore;
        private readonly IReminderDefaults _reminderDefaults;
        private readonly Func<Domain.Authentication.User> _getUser;
        private readonly PermissionDetailsParams _viewParams;
        private readonly IEmployeeService _employeeService;
        private readonly INotificationRegistry _notificationRegistry;
        private readonly ISynchronizer _synchronizer;
        private IDisposable _learnMoreTappedDisposable;
        /// <summary>
        /// Grant results arrive from two sources: _permissionGrantedDsp holds the permission
        /// service's stream and _viewPermGrantdDisposable holds the view's stream.
        /// </summary>
        private IDisposable _askPermissionTpdDsp;
        private IDisposable _permissionGrantedDsp;
        private IDisposable _viewPermGrantdDisposable;

        public PermissionDetailsViewDriver(IPermissionDetailsView view,
            PermissionDetailsParams viewParams,
            IPermissionService permissionService,
            IKeyValueStore keyValueStore,
            IReminderDefaults reminderDefaults,
            IEmployeeService employeeService,
            INotificationRegistry notificationRegistry,
            ISynchronizer synchronizer,
            Func<Domain.Authentication.User> getUser)
        {
            _permissionService = permissionService;
            _viewParams = viewParams;
            _keyValueStore = keyValueStore;
            _reminderDefaults = reminderDefaults;
            _getUser = getUser;
            _employeeService = employeeService;
            _notificationRegistry = notificationRegistry;
            _synchronizer = synchronizer;
            SetView(view);
        }
        protected override void OnViewCompleted()
        {
            _learnMoreTappedDisposable?.Dispose();
            _learnMoreTappedDisposable = null;

            _askPermissionTpdDsp?.Dispose();
            _askPermissionTpdDsp = null;

            _permissionGrantedDsp?.Dispose();
            _permissionGrantedDsp = null;

            _viewPermGrantdDisposable?.Dispose();
            _viewPermGrantdDisposable = null;
        }
        protected override void OnViewReady(IPermissionDetailsView view)
        {
            _learnMoreTappedDisposable?.Dispose();
            // Subscribe takes an Action, so these async lambdas run as async void and the
            // subscription does not wait for them.
            _learnMoreTappedDisposable = view.LearnMoreTapped.Subscribe(async x => await OnLearnMoreTapped());

            _askPermissionTpdDsp?.Dispose();
            _askPermissionTpdDsp = view.AskPermissionTapped.Subscribe(OnAskPermissionTpd);

            _permissionGrantedDsp?.Dispose();
            _permissionGrantedDsp = _permissionService.PermissionGranted.Subscribe(async obj => await OnPermissionGranted(obj));

            _viewPermGrantdDisposable?.Dispose();
            _viewPermGrantdDisposable = view.PermissionGrantedObs.Subscribe(async obj => await OnPermissionGranted(obj));
        }
        protected override async Task OnViewReadyAsync(IPermissionDetailsView view)
        {
            await SetupView();
        }

        /// <summary>
        /// Notification gets fixed text. Every other type uses location text: on first launch a
        /// plain share-location prompt with no Learn More; afterwards a header naming the company,
        /// falling back to YourCompany when there are no settings, plus a Learn More button.
        /// </summary>
        private async Task SetupView()
        {
            switch (_viewParams.PermissionType)
            {
                case PermissionType.Notification:
                    View?.SetPermissionHeaderText(LocalizedStrings.Notifications);
                    View?.SetPermissionBodyText(LocalizedStrings.RemindersHelpKeepYouOnTime);
                    View?.SetPermissionButtonText(LocalizedStrings.Continue);
                    break;
                default:
                    // Defaulting to false means a missing key counts as the first launch.
                    if (!_keyValueStore.GetBoolean("HasLaunchedOnce", false))
                    {
                        View?.SetPermissionHeaderText(LocalizedStrings.LocationAccess);
                        View?.SetPermissionBodyText(LocalizedStrings.GetLocationBasedRemindersAndShareYourLocationWhenOnTheClock);
                        View?.SetPermissionButtonText(LocalizedStrings.ShareLocation);
                        View?.ShowLearnMoreButton(false);
                    }
                    else
                    {
                        var companySettings = await _employeeService.GetCompanySettings();
                        var companyName = companySettings == null ? LocalizedStrings.YourCompany : companySettings.Name;
                        View?.SetPermissionHeaderText(string.Format(LocalizedStrings.NeedsToKnowYourLocation, companyName));
                        View?.SetPermissionBodyText(LocalizedStrings.ToClockInEnableLocationAccessForVelraNia);
                        View?.SetPermissionButtonText(LocalizedStrings.ShareLocation);
                        View?.ShowLearnMoreButton(true);
                        View?.SetLearnMoreBtnText(LocalizedStrings.LearnMore);
                    }
                    break;
            }
            // The back button and the location flags are applied whatever the permission type.
            View?.ShowBackButton(_viewParams.ShowBackButton);
            View?.SetLocationVariables(_viewParams.IsLocationRequired, _viewParams.IsGPSTrakEnabled);
        }
        private void OnAskPermissionTpd(object obj)
        {
            // Any other permission type makes the ask button do nothing.
            switch (_viewParams.PermissionType)
            {
                case PermissionType.Location:
                case PermissionType.LocationOptional:
                    _permissionService.RequestLocationPermission();
                    break;
                case PermissionType.Notification:
                    _permissionService.RequestNotificationPermission();
                    break;
            }
        }
        private async Task OnPermissionGranted(bool granted)
        {
            // Read before the branch below can set the flag.
            var isFirstLaunch = !_keyValueStore.GetBoolean("HasLaunchedOnce", false);
            switch (_viewParams.PermissionType)
            {
                case PermissionType.Location:
                case PermissionType.LocationOptional:
                    // If the permission is granted or this is the first launch, the flag is set,
                    // jobs sync when granted, and the view dismisses. A later denial shows the
                    // settings dialog instead. For example, a first-launch denial sets the flag,
                    // skips the sync and calls DismissView(true).
                    if (granted || isFirstLaunch)
                    {
                        if (isFirstLaunch) _keyValueStore.Set("HasLaunchedOnce", true);
                        if (granted) await _synchronizer.SyncJobs();
                        View?.DismissView(isFirstLaunch);
                    }
                    else View?.ShowSettingsDialog();

                    // The caller's callback runs whether the permission was granted or not.
                    _viewParams.OnPermissionAction?.Invoke(granted);

                    break;
                case PermissionType.Notification:
                    // Registration and reminder defaults happen only when the permission is
                    // granted and the user is authenticated. Either way, the screen then moves on
                    // to location.
                    if (granted)
                    {
                        var user = _getUser();
                        if (user.IsAuthenticated)
                        {
                            _notificationRegistry.Register();
                            _reminderDefaults.EstablishDefaultsForEmployee(user.EmployeeId);
                        }
                    }
                    // This mutates the caller's params object, so the caller sees the new type as
                    // well.
                    _viewParams.PermissionType = PermissionType.LocationOptional;
                    await SetupView();
                    break;
                default:
                    break;
            }
        }
        private async Task OnLearnMoreTapped()
        {
            // The flag is set even on the notification path. The following location screen
            // therefore reads it as true and shows the company-named variant with Learn More.
            _keyValueStore.Set("HasLaunchedOnce", true);
            if (_viewParams.PermissionType == PermissionType.Notification)
            {
                _viewParams.PermissionType = PermissionType.LocationOptional;
                await SetupView();
            }
            else View?.ShowLearnMoreView();
        }
    }

    /// <summary>
    /// All members are settable; the driver itself rewrites PermissionType.
    /// </summary>
    public class PermissionDetailsParams
    {
        public PermissionType PermissionType { get; set; }
        public Action<bool> OnPermissionAction { get; set; }
        public bool ShowBackButton { get; set; }
        public bool IsLocationRequired { get; set; }
        public bool IsGPSTrakEnabled { get; set; }
    }
}
