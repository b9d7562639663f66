/*
 * Drives the email notification settings screen. On appearing, it subscribes to save taps, sets
 * the two section labels, loads the current employee's stored choices and gives the view the
 * picker options. On save, it checks connectivity and sends both selections to the employee
 * service. The save subscription lives from appearing until disappearing.
 */
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Employees;
using Xamarin.Essentials;
using static VelraNia.Mobile.Domain.Authentication.User;
using VelraNia.Locale;
using VelraNia.Mobile.Interfaces;
using System;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Drivers;

namespace VelraNia.Mobile.UI.Settings.EmailSettings
{
	public class EmailSettingsViewDriver : ViewDriver<IEmailSettingsView>
	{
        private readonly IEmployeeService _employeeService;
        private readonly INetworkStatus _networkStatus;
        private readonly IReportingService _reportingService;
        private readonly Func<User> _getUser;
        /// <summary>
        /// Subscription to the view's save stream; null while the view is not shown.
        /// </summary>
        private IDisposable _saveTapped;

        public EmailSettingsViewDriver(
            IEmailSettingsView view,
            IEmployeeService employeeService,
            INetworkStatus networkStatus,
            IReportingService reportingService,
            Func<User> getUser)
        {
            _employeeService = employeeService;
            _networkStatus = networkStatus;
            _reportingService = reportingService;
            _getUser = getUser;
          
            SetView(view);
		}


        protected override async Task OnViewAppearedAsync(IEmailSettingsView view)
        {

            // Disposing first means appearing twice without disappearing still leaves one
            // subscription, so a tap saves once.
            _saveTapped?.Dispose();
            _saveTapped = view.SaveButtonTapped
                            .Subscribe(async vm => await OnSaveTapped(vm));

            try
            {
                var vm = new EmailSettingsViewModel(
                    LocalizedStrings.Comments,
                    LocalizedStrings.ReceiveEmailsForCommentsLeftOnJobsYouFollow,
                    LocalizedStrings.MentionedInAComment,
                    LocalizedStrings.ReceiveEmailsForAllCommentsWherePeopleMentionYou);

                // Labels are set before the employee fetch, so the headings show even if that
                // fetch fails.
                view.SetLabels(vm);

                // do get emp settings
                VelraNia.Mobile.Domain.Employee emp = await _employeeService.GetEmployeeAsync(_getUser().EmployeeId);

                // Keys are picker row positions, for example row 1 maps to the daily summary
                // option and row 2 to never.
                var positionMap = new Dictionary<int, EmailSettingsOption>()
                {
                    { 0, new EmailSettingsOption(EmailNotificationType.Individually, LocalizedStrings.IndividuallyAndImmediately) },
                    { 1, new EmailSettingsOption(EmailNotificationType.Daily, LocalizedStrings.AsASummaryOnceADay) },
                    { 2, new EmailSettingsOption(EmailNotificationType.Never, LocalizedStrings.Never) }
                };
                vm.FollowedSelection = emp.EmailNotificationFollowed;
                vm.TaggedSelection = emp.EmailNotificationTagged;
                vm.PositionMap = positionMap;
                view?.LoadPickerData(vm);
            }
            catch (Exception e)
            {
                view?.OnError(LocalizedStrings.SorrySomethingWentWrong);
                _reportingService.HandledException(e);
            }
            
        }


        protected override void OnViewDisappeared(IEmailSettingsView view)
        {
            _saveTapped?.Dispose();
            // Nulled after disposing, so the next appearance's null-conditional dispose does
            // nothing.
            _saveTapped = null;
        }

        /// <summary>
        /// Sends the tagged and followed selections carried by the model the view emitted with the
        /// tap.
        /// </summary>
        private async Task OnSaveTapped(EmailSettingsViewModel model)
        {
            if (_networkStatus.GetInternetReachability())
            {
                View?.ShowLoading(LocalizedStrings.SavingSettingsDotDotDot);
                
                bool success = await _employeeService.SaveEmailNotificationSettings(model.TaggedSelection, model.FollowedSelection);

                if (success)
                    View?.ShowAlert(LocalizedStrings.Success, LocalizedStrings.EmailSettingsSavedSuccessfully);
                else
                    View?.OnError(LocalizedStrings.SorrySomethingWentWrong);

                View?.HideLoading();
            }
            else
            {
                // Offline, nothing is sent and no loading indicator is shown, only an alert.
                View.ShowAlert(LocalizedStrings.NoNetwork, LocalizedStrings.ANetworkConnectionIsRequiredToSaveEmailSettings);
            }
        }
    }
}
