/*
 * Drives the permission prompt shown around sign-in. It fills the view for a notification or
 * location request, asks the permission service when the button is tapped, and handles permission
 * results from two streams, the permission service and the view, both routed to
 * OnPermissionGranted. Once a notification result arrives, it registers notifications and turns
 * itself into a location prompt, so one driver walks the user through both requests in order. The
 * stored HasLaunchedOnce flag decides whether location text is shown and what DismissView is told.
 * Subscriptions are renewed in OnViewReady and released in OnViewCompleted.
 */
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Permissions;
using System;
using VelraNia.Mobile.Services.Reminders;
using System.Threading.Tasks;

namespace VelraNia.Mobile.UI.SignInPrompt
{
    public class SignInPromptViewDriver : ViewDriver<ISignInPromptView>
    {
        private readonly IPermissionService _permissionService;
        private readonly IKeyValueStore _keyValueStore;
        private readonly IReminderDefaults _reminderDefaults;
        private readonly Func<Domain.Authentication.User> _getUser;

        private readonly SignInPromptParams _viewParams;
        private readonly INotificationRegistry _notificationRegistry;
        private readonly ISynchronizer _synchronizer;
        /// <summary>
        /// These three subscriptions live from OnViewReady until OnViewCompleted.
        /// </summary>
        private IDisposable _askPermissionTpdDsp;
        private IDisposable _permissionGrantedDsp;
        private IDisposable _viewPermGrantdDisposable;

        public SignInPromptViewDriver(ISignInPromptView view, 
                                      SignInPromptParams viewParams, 
                                      IPermissionService permissionService, 
                                      IKeyValueStore keyValueStore, 
                                      IReminderDefaults reminderDefaults,
                                      INotificationRegistry notificationRegistry,
                                      ISynchronizer synchronizer,
                                      Func<Domain.Authentication.User> getUser)
        {
            _permissionService = permissionService;
            _viewParams = viewParams;
            _keyValueStore = keyValueStore;
            _reminderDefaults = reminderDefaults;
            _getUser = getUser;
            _notificationRegistry = notificationRegistry;
            _synchronizer = synchronizer;
            SetView(view);
        }

        protected override void OnViewCompleted()
        {
            // Each subscription is disposed and cleared so no permission result or tap reaches a
            // finished view, and a later OnViewReady starts clean.
            _askPermissionTpdDsp?.Dispose();
            _askPermissionTpdDsp = null;
            _permissionGrantedDsp?.Dispose();
            _permissionGrantedDsp = null;
            _viewPermGrantdDisposable?.Dispose();
            _viewPermGrantdDisposable = null;
        }

        protected override void OnViewReady(ISignInPromptView view)
        {
            // Disposing before subscribing keeps a repeated OnViewReady from stacking duplicate
            // handlers.
            _askPermissionTpdDsp?.Dispose();
            _askPermissionTpdDsp = view.AskPermissionTapped.Subscribe(OnAskPermissionTpd);
            _permissionGrantedDsp?.Dispose();
            // The service stream and the view stream both feed the same handler, so a result from
            // either source follows one path.
            _permissionGrantedDsp = _permissionService.PermissionGranted.Subscribe(async obj => await OnPermissionGranted(obj));
            _viewPermGrantdDisposable?.Dispose();
            _viewPermGrantdDisposable = view.PermissionGrantedObs.Subscribe(async obj => await OnPermissionGranted(obj));

            SetupView();
        }

        /// <summary>
        /// Builds the prompt for the current PromptType; it is called again after a notification
        /// result, once the type has switched to Location.
        /// </summary>
        private void SetupView()
        {
            View?.SetPromptImageView(_viewParams.PromptType);
            if (_viewParams.PromptType == PromptType.Notification)
            {
                View?.SetPromptHeaderText(LocalizedStrings.Notifications);
                View?.SetPromptBodyText(LocalizedStrings.VelraniaWouldLikeToSendRemindersToKeepYouOnTime);
                View?.SetPromptButtonText(LocalizedStrings.LetsDoIt);
                return;
            }
            
            // On a later launch a location prompt sets only the image, so the location text and
            // button label are shown only before HasLaunchedOnce is stored.
            if (!_keyValueStore.GetBoolean("HasLaunchedOnce", false))
            {
                View?.SetPromptHeaderText(LocalizedStrings.StayConnected);
                View?.SetPromptBodyText(LocalizedStrings.ShareLocationWithYourTeamWhileYoureOnTheClock);
                View?.SetPromptButtonText(LocalizedStrings.KeepMeConnected);
                View?.SetLocationVariables(_viewParams.IsLocationRequired, _viewParams.IsGPSTrakEnabled);
            }
        }
        
        /// <summary>
        /// Only Location and Notification start a request; any other PromptType makes the tap do
        /// nothing.
        /// </summary>
        private void OnAskPermissionTpd(object obj)
        {
            switch (_viewParams.PromptType)
            {
                case PromptType.Location:
                    _permissionService.RequestLocationPermission();
                    break;

                case PromptType.Notification:
                    _permissionService.RequestNotificationPermission();
                    break;
            }

        }
        private async Task OnPermissionGranted(bool granted)
        {
            // Read before the flag is written below, so the value passed to DismissView reflects
            // the state before this result.
            bool isFirstLaunch = !_keyValueStore.GetBoolean("HasLaunchedOnce", false);
            
            switch (_viewParams.PromptType)
            {
                case PromptType.Location:
                    // A denial after the first launch leaves the prompt open. On first launch it
                    // closes either way: denied sets the flag and calls DismissView(true) without
                    // syncing; a later grant syncs jobs and then calls DismissView(false).
                    if (granted || isFirstLaunch)
                    {
                        if (isFirstLaunch)
                            _keyValueStore.Set("HasLaunchedOnce", true);

                        if (granted)
                            await _synchronizer.SyncJobs();

                        View?.DismissView(isFirstLaunch);
                    }
                    break;

                case PromptType.Notification:
                    if (granted)
                    {
                        var user = _getUser.Invoke();
                        // Defaults are set only for an authenticated user, so the EmployeeId of a
                        // signed-out user is never used.
                        if (user.IsAuthenticated)
                        {
                            _reminderDefaults.EstablishDefaultsForEmployee(user.EmployeeId);
                        }
                    }

                    // Registration runs whether or not notifications were granted.
                    _notificationRegistry.Register();

                    // Changes the params instance handed in at resolve time, so later taps request
                    // location permission and the rebuilt view shows the location text if
                    // HasLaunchedOnce is still unset.
                    _viewParams.PromptType = PromptType.Location;
                    SetupView();
                    break;
            }
        }
    }
}
