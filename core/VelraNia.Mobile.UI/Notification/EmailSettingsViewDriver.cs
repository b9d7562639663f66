/*
 * Loads and saves an employee's email notification preferences for two cases: comments on followed
 * jobs and mentions in comments. When the view appears, it subscribes to the save button, sets the
 * section labels, fetches the current employee and gives the view a model holding the current
 * choices and a map from picker position to option. Saving first checks network reachability, then
 * sends both choices and shows a success alert or an error.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.WebApi;

namespace VelraNia.Mobile.UI.Notification
{
	public class EmailSettingsViewDriver : ViewDriver<IEmailSettingsView>
	{
		private readonly IEmployeeService _employeeService;
        private readonly INetworkStatus _networkStatus;
        private readonly ReportingService _reportingService;
        private readonly Func<User> _getUser;

		const string followedSectionTitle = "Comments";
		const string followedSectionDesc = "Receive emails for comments left on jobs you follow.";

		const string taggedSectionTitle = "Mentioned in a Comment";
		const string taggedSectionDesc = "Receive emails for all comments where people mention you.";

		const string error = "Sorry, something went wrong.";
		const string noNetworkTitle = "No Network";
		const string noNetworkBody = "A network connection is required to save email settings.";
		const string successTitle = "Success";
		const string successBody = "Email settings saved successfully";
		const string pleaseWait = "Saving settings...";

		const string individually = "Individually and immediately";
		const string summary = "As a summary, once a day";
		const string never = "Never";

		private IDisposable _saveTapped;

		public EmailSettingsViewDriver(
            IEmailSettingsView view,
			IEmployeeService employeeService,
            INetworkStatus networkStatus,
            ReportingService reportingService,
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
            _saveTapped?.Dispose();
            // Disposing the previous subscription first stops a repeated appearance from saving
            // twice per tap.
            _saveTapped = view.SaveButtonTapped.Subscribe(async vm => await OnSaveTapped(vm));

			try
			{
				var viewModel = new EmailSettingsViewModel(
					followedSectionTitle, 
					followedSectionDesc, 
					taggedSectionTitle, 
					taggedSectionDesc);
				
                // The labels are set before the network fetch, so the sections are titled even if
                // loading the employee fails.
                view.SetLabels(viewModel);

				var employee = await _employeeService.GetEmployeeAsync(_getUser().EmployeeId);

                // The keys are picker positions in display order; for example, position 1 maps to
                // Summary.
                var positionMap = new Dictionary<int, EmailSettingsOption>
				{
					{ 0, new EmailSettingsOption(Mobile.Models.EmailNotificationType.Individually, individually) },
					{ 1, new EmailSettingsOption(Mobile.Models.EmailNotificationType.Summary, summary) },
					{ 2, new EmailSettingsOption(Mobile.Models.EmailNotificationType.Never, never) }
				};

				viewModel.FollowedSelection = employee.EmailNotificationFollowed;
				viewModel.TaggedSelection = employee.EmailNotificationTagged;
				viewModel.PositionMap = positionMap;

				view?.LoadPickerData(viewModel);
			}
			catch (Exception ex)
			{
				view?.OnError(error);
				_reportingService.HandledException(ex);
			}
		}

		protected override void OnViewDisappeared(IEmailSettingsView view)
		{
			_saveTapped?.Dispose();
		}

		private async Task OnSaveTapped(EmailSettingsViewModel model)
		{
			// Without a connection nothing is sent, and the current selections stay in the view.
			if (_networkStatus.GetInternetReachability())
			{
                View?.ShowLoading(pleaseWait);

				// The tagged choice is passed before the followed one, the reverse of the order
				// the labels are given to the model.
				var succeded = await _employeeService.SaveEmailNotificationSettings(model.TaggedSelection, model.FollowedSelection);

				if (succeded)
					View?.ShowAlert(successTitle, successBody);
                else
                    View?.OnError(error);

				// The loading indicator is hidden only after the result alert or error has been
				// shown.
				View?.HideLoading();
			}
			else
				View.ShowAlert(noNetworkTitle, noNetworkBody);
		}
	}
}
