/*
 * Handles a tap on a time-off request item by loading that request and its employee policy, then
 * opening the request details screen. A progress dialog stays up while the two calls run. A
 * failure is reported, logged and shown to the user as an error alert instead of opening the
 * screen.
 */
using System;
using Android.App;
using Android.Content;
using Android.Views;
using VelraNia.Mobile.UI;
using Java.Lang;
using VelraNia.Mobile.Droid.Common;
using Serilog;

namespace VelraNia.Mobile.Droid.Features.TimeOff.TimeOffRequest
{
    internal class TimeOffRequestItemClickListener : Java.Lang.Object, View.IOnClickListener
    {
        private readonly int _requestId;

        [Mobile.Services.Inject]
        private Mobile.Services.TimeOff.ITimeOffService _timeOffService { get; set; }
        [Mobile.Services.Inject]
        private Mobile.IReportingService _reportingService { get; set; }
        [Mobile.Services.Inject]
        private ILogger _logger { get; set; }

        public TimeOffRequestItemClickListener(int requestId)
        {
            // The services below are filled by the injector in this constructor, so they are ready
            // before any click.
            _requestId = requestId;

            //Inject dependency
            Mobile.Services.ServiceInjector.InjectProperties(this);
        }

        /// <summary>
        /// async void because the click callback returns nothing; exceptions are caught inside so
        /// none escapes into the UI thread.
        /// </summary>
        async void View.IOnClickListener.OnClick(View v)
        {
            AlertDialog progress = Dialogs.IndeterminateProgress(v.Context, 
                LocalizedStrings.LookingUpYourPolicyInformationDotDotDot,
                LocalizedStrings.PleaseWait);

            progress.Show();

            try
            {
                var request = await _timeOffService.GetTimeOffRequest(_requestId);
                // Runs only after the first call, because the policy lookup needs the employee and
                // policy ids from the loaded request.
                var employeePolicy = await _timeOffService.GetEmployeeTimeOffPolicy(request.EmployeeId, request.TimeOffPolicyId);

                Intent intent = TimeOffRequestDetailsActivity.GetIntent(
                    v.Context,
                    employeePolicy,
                    request);
                
                v.Context.StartActivity(intent);
            }
            catch (System.Exception exception)
            {
                _reportingService.HandledException(exception);
                _logger.Error(exception, "TimeOffRequestItem - ViewDetails");
                Dialogs.ErrorAlert(v.Context,
                        LocalizedStrings.SorryButAnErrorHasOccurred)
                    .Show();
            }

            // Reached on success and after the catch, so the progress dialog is always closed once
            // the calls end.
            progress.Dismiss();
            progress.Dispose();
        }
    }
}
