using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.TimeOff;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Models;
using Newtonsoft.Json;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace VelraNia.Mobile.Droid.Features.TimeOff.TimeOffRequest
{
    /// <summary>
    ///     A time-off request of a policy: its details with the cancel footer, or, without a request, the steps of a new one
    ///     (dates and duration, hours per day for partial days, notes, confirmation) under the control bar.
    /// </summary>
    [Activity(
        Theme = "@style/VelraNiaTheme",
        ScreenOrientation = ScreenOrientation.Portrait,
        Label = "TimeOffRequestDetailsActivity")]
    public class TimeOffRequestDetailsActivity : AppCompatActivity, IOnCancelTappedListener, IOnControlSelected,
        IOnRequestHeaderSelection, IOnDaysItemHandler, IOnNotesChanged
    {
        #region Private Variables

        private const string EmployeePolicyKey = "EmployeePolicy";
        private const string RequestKey = "Request";
        /// <summary>
        /// A full day counts as 8 hours, and an unedited partial day as 4.
        /// </summary>
        private const int FullDayHours = 8;
        private const int PartialDayHours = 4;

        private TimeOffEmployeePolicyModel _employeePolicy;
        private TimeOffRequestModel _request;
        private TimeOffRequestControlFragment _controlFragment;

        private RequestDurationType _durationType = RequestDurationType.FullDays;
        /// <summary>
        /// Only the date part of these is used when days are built.
        /// </summary>
        private DateTime _fromDate = DateTime.Now;
        private DateTime _toDate = DateTime.Now;
        private List<TimeOffSelectHoursAdapter.ItemDay> _days;
        private string _notes;

        [Inject] private ITimeOffService _timeOffService { get; set; }
        [Inject] private IReportingService _reportingService { get; set; }

        #endregion

        /// <summary>
        /// Both models go through the intent as JSON; leaving out the request opens the new-request
        /// steps.
        /// </summary>
        public static Intent GetIntent(Context context, TimeOffEmployeePolicyModel employeePolicy, TimeOffRequestModel request)
        {
            var intent = new Intent(context, typeof(TimeOffRequestDetailsActivity));
            intent.PutExtra(EmployeePolicyKey, JsonConvert.SerializeObject(employeePolicy));
            if (request != null) intent.PutExtra(RequestKey, JsonConvert.SerializeObject(request));
            return intent;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ServiceInjector.InjectProperties(this);

            _employeePolicy = JsonConvert.DeserializeObject<TimeOffEmployeePolicyModel>(Intent.GetStringExtra(EmployeePolicyKey));
            var strRequest = Intent.GetStringExtra(RequestKey);

            SetContentView(Resource.Layout.activity_timeoff_request);
            var toolbar = FindViewById<Toolbar>(Resource.Id.timeoff_request_toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            toolbar.Title = _employeePolicy.Policy.PolicyName;

            // A passed request opens read-only details, and no control bar is made.
            if (strRequest != null)
            {
                _request = JsonConvert.DeserializeObject<TimeOffRequestModel>(strRequest);

                var footer = TimeOffRequestDetailsFooterFragment.CreateInstance(IsCancelEnabled());
                footer.SetOnCancelTappedListner(this);
                ShowFooter(footer);
                ShowContent(TimeOffRequestDetailsFragment.CreateInstance(_request, _employeePolicy));
                return;
            }

            var header = TimeOffRequestHeaderFragment.CreateInstance(this, _employeePolicy);
            header.SetOnRequestHeaderSelectionListener(this);
            _controlFragment = new TimeOffRequestControlFragment();
            _controlFragment.SetOnControllSelectedListener(this);
            ShowFooter(_controlFragment);
            ShowContent(header);
        }

        public override bool OnSupportNavigateUp()
        {
            Finish();
            return true;
        }

        #region Listeners

        public void OnCancelTapped()
        {
            // Only pending or approved requests can be cancelled.
            if (!IsCancelEnabled()) return;

            Dialogs.Confirm(this, LocalizedStrings.AreYouSure, LocalizedStrings.CancelTimeOffRequest,
                LocalizedStrings.CancelTimeOffRequest, async result =>
                {
                    if (!result) return;

                    // The work is in an async callback, so any failure is caught and shown here.
                    try
                    {
                        await _timeOffService.PostCancelTimeOffRequestAsync(_request);
                        SetResult(Result.Ok);
                        Finish();
                    }
                    catch (Exception exception)
                    {
                        ShowError(exception);
                    }
                }, LocalizedStrings.NoCancel).Show();
        }

        public void OnControlSelected(ControlStatus controlStatus)
        {
            switch (controlStatus)
            {
                case ControlStatus.SelectHours:
                    var selectHours = TimeOffSelectHoursFragment.CreateInstance(_fromDate.Date, _toDate.Date);
                    selectHours.SetOnDaysAddedListener(this);
                    ShowContent(selectHours);
                    // Each step sets the next one: SelectHours, then Notes, then Confirm, then
                    // SendRequest.
                    _controlFragment.ChangeNextButtonText(ControlStatus.Notes);
                    break;

                case ControlStatus.Notes:
                    var notes = new TimeOffRequestNotesFragment();
                    notes.SetOnNotesChangedListener(this);
                    ShowContent(notes);
                    _controlFragment.ChangeNextButtonText(ControlStatus.Confirm);
                    break;

                case ControlStatus.Confirm:
                    // The request is built once, at confirmation, and that same object is what
                    // gets posted.
                    _request = CreateRequest();
                    ShowContent(TimeOffRequestDetailsFragment.CreateInstance(_request, _employeePolicy, true));
                    _controlFragment.ChangeNextButtonText(ControlStatus.SendRequest);
                    break;

                case ControlStatus.SendRequest:
                    SendRequest();
                    break;
            }
        }

        public void OnRequestDurationSelected(RequestDurationType requestDurationType)
        {
            _durationType = requestDurationType;
            // Changing the duration or either date drops the picked hours, so days are rebuilt
            // from the dates.
            _days = null;
            _controlFragment.ChangeNextButtonText(requestDurationType);
        }

        public void OnFromDateSet(DateTime fromDate)
        {
            _fromDate = fromDate;
            _days = null;
        }

        public void OnToDateSet(DateTime toDate)
        {
            _toDate = toDate;
            _days = null;
        }

        public void OnDaysAdded(List<TimeOffSelectHoursAdapter.ItemDay> days)
        {
            _days = days;
        }

        public void OnNotesChanged(string notes)
        {
            _notes = notes;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Needs a request; it is only called when the details were opened with one.
        /// </summary>
        private bool IsCancelEnabled()
        {
            return _request.Status == CSTimeOffRequestStatus.Pending || _request.Status == CSTimeOffRequestStatus.Approved;
        }

        private void ShowContent(Fragment fragment)
        {
            SupportFragmentManager.BeginTransaction()
                .Replace(Resource.Id.timeoff_request_content, fragment)
                .Commit();
        }

        private void ShowFooter(Fragment fragment)
        {
            SupportFragmentManager.BeginTransaction()
                .Replace(Resource.Id.timeoff_request_footer, fragment)
                .Commit();
        }

        private TimeOffRequestModel CreateRequest()
        {
            // Full days are eight hours each; partial days are the hours picked, four a day until one is changed
            var hours = _durationType == RequestDurationType.FullDays ? FullDayHours : PartialDayHours;
            // The dates must run forward, since with _toDate before _fromDate the day list is
            // empty or the range throws, and First and Last below need at least one day.
            var days = _durationType == RequestDurationType.PartialDays && _days != null
                ? _days.Select(d => new TimeOffRequestDayModel { Start = d.Start, End = d.End }).ToList()
                : Enumerable.Range(0, (_toDate.Date - _fromDate.Date).Days + 1)
                    .Select(i => _fromDate.Date.AddDays(i))
                    .Select(d => new TimeOffRequestDayModel { Start = d, End = d.AddHours(hours) })
                    .ToList();

            foreach (var day in days)
            {
                // For example, Monday to Wednesday in full days gives 3 days of 480 minutes, which
                // is 1440 minutes, so HoursTotal is 24.
                day.Minutes = (day.End - day.Start).TotalMinutes;
            }

            return new TimeOffRequestModel
            {
                CompanyId = _employeePolicy.CompanyId,
                EmployeeId = _employeePolicy.EmployeeId,
                TimeOffPolicyId = _employeePolicy.TimeOffPolicyId,
                Policy = _employeePolicy.Policy,
                Status = CSTimeOffRequestStatus.Pending,
                Description = _notes,
                Start = days.First().Start,
                End = days.Last().End,
                HoursTotal = (decimal)days.Sum(d => d.Minutes) / 60,
                TimeOffDays = days
            };
        }

        /// <summary>
        /// Async void, so every failure must be caught inside; the progress dialog is dismissed on
        /// both paths.
        /// </summary>
        private async void SendRequest()
        {
            var progress = Dialogs.IndeterminateProgress(this, LocalizedStrings.PleaseWait);
            progress.Show();

            try
            {
                await _timeOffService.PostTimeOffRequestAsync(_request);
                progress.Dismiss();
                SetResult(Result.Ok);
                Finish();
            }
            catch (Exception exception)
            {
                progress.Dismiss();
                ShowError(exception);
            }
        }

        private void ShowError(Exception exception)
        {
            // The exception is logged before the user sees a generic message.
            _reportingService.HandledException(exception);
            Dialogs.ErrorAlert(this, LocalizedStrings.SorryButAnErrorHasOccurred).Show();
        }

        #endregion
    }
}
