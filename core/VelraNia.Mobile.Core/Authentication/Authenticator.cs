/*
 * Handles sign-in and sign-out, and publishes the signed-in user as an observable stream. Each
 * sign-in path checks connectivity and calls the auth API. It then passes the signup check and
 * session setup to IAuthenticatorSupport, and pushes an AuthenticatedUser only when that setup
 * returns no error message. Logout removes geofences and, when voluntary, clocks out and syncs an
 * open clock event. It then purges local data, pushes an UnauthenticatedUser and reports a "User
 * Logged Out" event. No public method rethrows: failures become localized messages or reported
 * handled exceptions.
 */
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Geofencing;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.Services.ClockEvents;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Native;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.TimeTracking.States;
using VelraNia.Mobile.WebApi;
using Serilog;
using System;
using System.Collections.Generic;
using System.Net;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace VelraNia.Mobile.Core.Authentication
{
    public class Authenticator : IAuthenticator
    {
        private readonly IAuthenticatorSupport _authenticatorSupport;
        private readonly INetworkMonitor _networkMonitor;
        private readonly IAuthApi _authApi;
        private readonly IEmployeeService _employeeService;
        private readonly IReportingService _reportingService;
        private readonly ICSGeofenceService _csGeofenceService;
        private readonly ILogger _logger;
        private readonly ITimeClock _timeClock;
        private readonly ISynchronizer _synchronizer;
        private readonly IClockEventService _clockEventService;
        private readonly ILocalizedStrings _localizedStrings;
        /// <summary>
        /// Holds the latest user, so a new subscriber to CurrentUser gets it at once; the logout
        /// methods read its Value to find the employee id.
        /// </summary>
        private readonly BehaviorSubject<User> _userSub;
        public IObservable<User> CurrentUser => _userSub;

        public Authenticator(
            IAuthenticatorSupport support,
            INetworkMonitor networkMonitor,
            IAuthApi authApi,
            IEmployeeService employeeService,
            IReportingService reporting,
            ICSGeofenceService csGeofenceSevice,
            ILogger logger,
            ITimeClock timeClock,
            ISynchronizer synchronizer,
            IClockEventService clockEventService,
            ILocalizedStrings localizedStrings)
        {
            _authenticatorSupport = support;
            _networkMonitor = networkMonitor;
            _authApi = authApi;
            _employeeService = employeeService;
            _reportingService = reporting;
            _csGeofenceService = csGeofenceSevice;
            _logger = logger;
            _timeClock = timeClock;
            _synchronizer = synchronizer;
            _clockEventService = clockEventService;
            _localizedStrings = localizedStrings;

            // The starting state comes from the employee service: a stored user gives an
            // AuthenticatedUser at startup, otherwise an UnauthenticatedUser.
            var user =
                _employeeService.User != null ?
                    (User)new AuthenticatedUser(_employeeService.User) :
                    new UnauthenticatedUser();

            _userSub = new BehaviorSubject<User>(user);
        }

        /// <summary>
        /// AttemptRestore is true whenever FinalizeLogin was reached, whether it succeeded or
        /// returned a message; it stays false for offline, incomplete signup and exception
        /// outcomes.
        /// </summary>
        public async Task<(bool Success, string ErrorMessage, bool AttemptRestore)> SignInViaEmail(string email, string password)
        {
            bool success = false;
            string errorMessage = null;
            bool attemptRestore = false;

            try
            {
                // When offline the API is never called and the result is (false, localized
                // message, false).
                if (!_networkMonitor.CurrentStatus.HasConnection)
                {
                    errorMessage = _localizedStrings.GetStringFromResource("NoInternetConnection");
                }
                else
                {
                    MobileLoginModel loginInfo = new MobileLoginModel
                    {
                        Email = email,
                        Password = password
                    };
                    var empModel = await _authApi.LoginAsync(loginInfo);

                    // This only fails for a non-null company-role model whose IsSignupComplete is
                    // false; a null model passes here and FinalizeLogin turns it into an
                    // incorrect-credentials message.
                    if (!_authenticatorSupport.IsCompanySignupComplete(empModel))
                    {
                        errorMessage = _localizedStrings.GetStringFromResource("SignupIncomplete");
                    }
                    else
                    {
                        // FinalizeLogin returns (employee, null) on success or a message on
                        // failure; a non-null message alone decides failure here.
                        var (employee, message2) = await _authenticatorSupport.FinalizeLogin(empModel);
                        if (message2 != null)
                        {
                            errorMessage = message2;
                            attemptRestore = true;
                        }
                        else
                        {
                            // The user is published before success is set, so subscribers see the
                            // new AuthenticatedUser before this method returns.
                            _userSub.OnNext(new AuthenticatedUser(employee));
                            success = true;
                            attemptRestore = true;
                        }
                    }
                }
            }
            catch (CSResponseException e) when (e.StatusCode == HttpStatusCode.BadRequest)
            {
                // A BadRequest from the login call is shown as wrong credentials; any other
                // exception goes to the general handler below, which also logs and reports it.
                errorMessage = _localizedStrings.GetStringFromResource("IncorrectEmailOrPassword");
            }
            catch (Exception e)
            {
                _logger.Error(e, "Authenticator.SignInViaEmail");
                _reportingService.HandledException(e);
                errorMessage = _localizedStrings.GetStringFromResource("SorryAnErrorOccurred");
            }

            return (success, errorMessage, attemptRestore);
        }

        /// <summary>
        /// Follows the email flow but uses early returns, and checks signup with
        /// CheckSignupStepStatus, which queries company settings from the server, instead of the
        /// model's IsSignupComplete flag.
        /// </summary>
        public async Task<(bool Success, string ErrorMessage, bool AttemptRestore)> SignInViaToken(string token)
        {
            try
            {
                if (!_networkMonitor.CurrentStatus.HasConnection)
                {
                    return (false, _localizedStrings.GetStringFromResource("NoInternetConnection"), false);
                }

                AuthenticationResult loginResult = await _authApi.LoginAsync(token);

                // The API's own error text is passed through unchanged rather than replaced with a
                // localized resource.
                if (!string.IsNullOrEmpty(loginResult.ErrorMessage))
                {
                    return (false, loginResult.ErrorMessage, false);
                }

                var employeeModel = loginResult.AuthenticatedEmployee;

                if (!await _authenticatorSupport.CheckSignupStepStatus(employeeModel))
                {
                    return (false, _localizedStrings.GetStringFromResource("SignupIncomplete"), false);
                }

                // Item1 is the employee and Item2 the error message, matching the named tuple
                // FinalizeLogin returns.
                var msg = await _authenticatorSupport.FinalizeLogin(employeeModel);
                var employee = msg.Item1;
                var message2 = msg.Item2;
                if (message2 != null)
                {
                    return (false, message2, true);
                }

                _userSub.OnNext(new AuthenticatedUser(employee));

                return (true, null, true);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Authenticator.SignInViaToken");
                _reportingService.HandledException(e);
                // Unlike the email flow there is no BadRequest case, so every failure, bad token
                // included, gives the generic message.
                return (false, _localizedStrings.GetStringFromResource("SorryAnErrorOccurred"), false);
            }
        }

        /// <summary>
        /// Success only means the request finished without throwing; the email address is not
        /// checked here.
        /// </summary>
        public async Task<(bool Success, string ErrorMessage)> GetLoginLinkViaEmail(string email)
        {
            try
            {
                if (!_networkMonitor.CurrentStatus.HasConnection)
                {
                    return (false, _localizedStrings.GetStringFromResource("NoInternetConnection"));
                }

                await _authApi.GetLoginLinkViaEmail(email);

                return (true, null);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Authenticator.GetLoginViaEmail");
                _reportingService.HandledException(e);

                return (false, _localizedStrings.GetStringFromResource("SorryAnErrorOccurred"));
            }
        }

        /// <summary>
        /// Each stage has its own try block, so a geofence failure does not stop the clock-out and
        /// data purge that follow.
        /// </summary>
        public async Task LogoutUser()
        {
            try
            {
                await _csGeofenceService.RemoveAllGeofencesAsync();
            }
            catch (Exception e)
            {
                _reportingService.HandledException(e);
            }

            try
            {
                // The time clock context is indexed by employee id; only a ClockEventEmployeeState
                // counts as clocked in, and it is closed, given locations and synced before
                // PurgeData drops the local tables.
                int id = _userSub.Value.EmployeeId;
                var currentState = _timeClock.CurrentContext[id];
                var clockEventSynced = false;
                var wasClockedIn = false;
                if (currentState is ClockEventEmployeeState state)
                {
                    wasClockedIn = true;
                    await _timeClock.ClockOut(state);
                    await _clockEventService.SetClockEventLocations();
                    clockEventSynced = await _synchronizer.SyncClockEvents();
                }

                // An exception anywhere above in this block skips the purge and the user change,
                // so the previous user stays published and the exception is only reported.
                await _authenticatorSupport.PurgeData();
                _userSub.OnNext(new UnauthenticatedUser());

                _reportingService.Event("User Logged Out",
                    new Dictionary<string, string>
                    {
                        {"Forced", false.ToString()},
                        {"UserLogoutInfo", $"EmployeeId:{id} WasClockedIn={wasClockedIn}, ClockEventSynced={clockEventSynced}"}
                    });
            }
            catch (Exception e)
            {
                _reportingService.HandledException(e);
            }
        }

        /// <summary>
        /// Does no clock-out and no sync, so the event always reports ClockEventSynced=false;
        /// returns at once when no one is signed in.
        /// </summary>
        public async Task ForceLogout()
        {
            try
            {
                if (_userSub.Value is UnauthenticatedUser)
                {
                    return;
                }
            }
            catch (Exception e)
            {
                _reportingService.HandledException(e);
            }

            try
            {
                await _csGeofenceService.RemoveAllGeofencesAsync();
            }
            catch (Exception e)
            {
                _reportingService.HandledException(e);
            }

            try
            {
                // The clocked-in state is read before PurgeData, because the purge reloads the
                // time clock for logout.
                var wasClockedIn = _timeClock.CurrentContext[_userSub.Value.EmployeeId] is ClockEventEmployeeState;

                int id = _userSub.Value.EmployeeId;

                await _authenticatorSupport.PurgeData();
                _userSub.OnNext(new UnauthenticatedUser());

                _reportingService.Event("User Logged Out",
                    new Dictionary<string, string>
                    {
                        {"Forced", true.ToString()},
                        {"UserLogoutInfo", $"EmployeeId:{id}, Forced=true, WasClockedIn={wasClockedIn}, ClockEventSynced=false"}
                    });
            }
            catch (Exception e)
            {
                _reportingService.HandledException(e);
            }
        }
    }
}
