/*
 * Turns forced clock-out application messages and web API notification strings into messages the
 * user sees. At initialization it subscribes to forced clock-out messages from the dispatcher and
 * attaches to the notification event of every registered web API. A web notification is shown as a
 * toast, replaced by localized text when it exactly matches a known server message. A forced
 * clock-out with a signed-in user is reported as an analytics event. A local notification then
 * follows, either directly for location or duration reasons, or only when the user's time clock
 * state is a clock event state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Autofac;
using VelraNia.Mobile.Domain.ApplicationMessages;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.TimeTracking.States;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.WebApi;

namespace VelraNia.Mobile.Core.Handlers
{
    public class NotificationHandler : ApplicationHandler
    {
        private readonly INotificationService _notificationService;
        private readonly IEmployeeService _employeeService;
        private readonly ITimeClock _timeClock;
        private readonly ILocalizedStrings _localizedStrings;
        private readonly IReportingService _reportingService;

        public NotificationHandler(INotificationService notificationService, IEmployeeService employeeService, ITimeClock timeClock, ILocalizedStrings localizedStrings, IReportingService reportingService)
        {
            _notificationService = notificationService;
            _employeeService = employeeService;
            _timeClock = timeClock;
            _localizedStrings = localizedStrings;
            _reportingService = reportingService;
        }

        public override void OnInitialize(IComponentContext context)
        {
            // OfType narrows the dispatcher stream so OnNotification receives only forced
            // clock-out messages.
            context.Resolve<ApplicationMessageDispatcher>().OfType<ForceClockedOutMessage>().Subscribe(OnNotification);

            // Resolving an enumerable makes Autofac return every registered IWebApi, so each one
            // gets the handler attached. The handlers are added with += and never removed here.
            var webApis = context.Resolve<IEnumerable<IWebApi>>();
            foreach (var webApi in webApis)
            {
                webApi.OnNotification += OnWebNotification;
            }
        }

        public void OnWebNotification(string message)
        {
            // Null or empty notifications produce no toast.
            if (message.IsNullOrEmpty()) return;
            string resource;

            // The table is rebuilt on every call. Keys use the default case-sensitive string
            // comparison, so the server text must match exactly, including punctuation. For
            // example, "Unable to update job" has no trailing period.
            var messageToString = new Dictionary<string, string>
            {
                { "A server error has occurred. Please try your request again.", LocalizedStrings.AServerErrorHasOccurredPleaseTryYourRequestAgain },
                { "Cannot access CompanyId for anonymous user", LocalizedStrings.CannotAccessCompanyIdForAnonymousUser },
                { "Cannot access EmployeeId for anonymous user", LocalizedStrings.CannotAccessEmployeeIdForAnonymousUser },
                { "LastSync not in correct date format.", LocalizedStrings.LastSyncNotInCorrectDateFormat },
                { "Must selection one send option.", LocalizedStrings.MustSelectionOneSendOption },
                { "Please provide a last sync date query.", LocalizedStrings.PleaseProvideALastSyncDateQuery },
                { "Sorry, could not delete your time. Please try again.", LocalizedStrings.SorryCouldNotDeleteYourTimePleaseTryAgain },
                { "Sorry, you are not authorized to make changes to your own timesheet.", LocalizedStrings.SorryYouAreNotAuthorizedToMakeChangesToYourOwnTimesheet },
                { "Sorry, your account has been deactivated. Please contact your administrator if you've received this message in error.", LocalizedStrings.SorryYourAccountHasBeenDeactivatedPleaseContactYourAdministratorIfYouveReceivedThisMessageInError },
                { "Sorry, your company account is not active. Please contact your account administrator for details.", LocalizedStrings.SorryYourCompanyAccountIsNotActivePleaseContactYourAccountAdministratorForDetails },
                { "The email or password provided is incorrect. Please try again.", LocalizedStrings.TheEmailOrPasswordProvidedIsIncorrectPleaseTryAgain },
                { "You are not authorized to modify job data.", LocalizedStrings.YouAreNotAuthorizedToModifyJobData },
                { "You are not authorized to modify task data.", LocalizedStrings.YouAreNotAuthorizedToModifyTaskData },
                { "You do not have permission to edit these employee's schedules.", LocalizedStrings.YouDoNotHavePermissionToEditTheseEmployeesSchedules },
                { "You do not have permission to perform this action.", LocalizedStrings.YouDoNotHavePermissionToPerformThisAction },
                { "You do not have permission to remove this schedule.", LocalizedStrings.YouDoNotHavePermissionToRemoveThisSchedule },
                { "You do not have write access to invoices.", LocalizedStrings.YouDoNotHaveWriteAccessToInvoices },
                { "Your account has been temporarily locked after too many failed login attempts. Please contact support for assistance.", LocalizedStrings.YourAccountHasBeenTemporarilyLockedAfterTooManyFailedLoginAttemptsPleaseContactSupportForAssistance },
                { "Unable to create job.", LocalizedStrings.UnableToCreateJob },
                { "Unable to create task.", LocalizedStrings.UnableToCreateTask },
                { "Unable to login. Please try again.", LocalizedStrings.UnableToLoginPleaseTryAgain },
                { "Unable to update job", LocalizedStrings.UnableToUpdateJob }
            };

            // A matched message is shown in its localized form. Any unmatched message is shown as
            // received.
            if (messageToString.TryGetValue(message, out resource))
            {
                _notificationService.ShowToast(resource, false);
            }
            else
            {
                _notificationService.ShowToast(message, false);
            }
        }

        private void OnNotification(ForceClockedOutMessage message)
        {
            // Without a signed-in user nothing is reported or shown.
            if (_employeeService.User == null) return;
            // The analytics event is recorded before any reason check, so every forced clock-out
            // with a user is reported, even if no notification follows.
            _reportingService.Event("Forced Clock Out");

            // These two reasons notify the user without consulting the time clock state, and they
            // skip the state check below.
            if (message.Reason == ForceClockOutReason.LocationTrackingDisabledForDevice || message.Reason == ForceClockOutReason.MaxClockInDurationReached)
            {
                var forceClockMessage = GetForcedClockOutMessage(message);
                // The message lookup can return null, so this check prevents sending an empty
                // notification.
                if (forceClockMessage != null)
                {
                    _notificationService.SendLocalForcedClockOutNotification(forceClockMessage);
                }
                
                return;
            }

            // For the remaining reasons, the time clock indexer returns this user's current state.
            // For example, an admin clock-out while the state is not a ClockEventEmployeeState
            // shows nothing.
            var state = _timeClock[_employeeService.User];
            if (!(state is ClockEventEmployeeState)) return;

            var forceClockOutMessage = GetForcedClockOutMessage(message);
            if (forceClockOutMessage != null)
            {
                _notificationService.SendLocalForcedClockOutNotification(forceClockOutMessage);
            }
        }

        /// <summary>
        /// Maps each known reason to its localized resource text. Any reason without a case returns
        /// null, which both call sites skip.
        /// </summary>
        private string GetForcedClockOutMessage(ForceClockedOutMessage message)
        {
            switch (message.Reason)
            {
                case ForceClockOutReason.AdminClockedYouOut:
                    return _localizedStrings.GetStringFromResource("AnAdminHasClockedYouOutFromTheWebsite");
                case ForceClockOutReason.CrewManagerClockedYouOut:
                    return _localizedStrings.GetStringFromResource("YouHaveBeenClockedOutFromACrewManager");
                case ForceClockOutReason.LocationTrackingDisabledForDevice:
                    return _localizedStrings.GetStringFromResource("YourEmployerHasSetRequirementsForKeepingYourLocationServicesEnabledButTheyHaveBeenDisabled");
                case ForceClockOutReason.MaxClockInDurationReached:
                    return _localizedStrings.GetStringFromResource("YourClockHasExpiredMaximumTimeAllowedForASingleClockInIs3Hours");
                default:
                    return null;
            }
        }
    }
}
