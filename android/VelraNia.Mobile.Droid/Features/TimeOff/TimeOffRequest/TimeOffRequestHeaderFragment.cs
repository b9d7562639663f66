/*
 * Shows the header of a time-off request form: a prompt naming the employee's policy, a
 * full-days/partial-days choice, and a from/to date pair that the user picks through date dialogs.
 * The policy arrives as JSON in the fragment arguments and is read back once the view exists.
 * Every date change goes through SetStartDate or SetEndDate, which update the label, keep from ≤
 * to, and report the new value to a weakly held IOnRequestHeaderSelection. The duration radio
 * buttons only forward the chosen RequestDurationType to that listener.
 */
using System;
using Android.Content;
using Android.OS;
using AndroidX.Fragment.App;
using Android.Views;
using Android.Widget;
using VelraNia.Locale;
using VelraNia.Locale.DateTimeLocale;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Extensions;
using VelraNia.Mobile.UI.Models;
using Newtonsoft.Json;
using Serilog;

namespace VelraNia.Mobile.Droid.Features.TimeOff.TimeOffRequest
{
    public class TimeOffRequestHeaderFragment : Fragment, View.IOnClickListener
    {
        #region Private Variables

        /// <summary>
        /// Bundle key that both CreateInstance and OnViewCreated use for the serialized policy, so
        /// the two must stay in step.
        /// </summary>
        private const string EmpPolicyKey = "policy_key";

        /// <summary>
        /// Both dates start at the current moment, time of day included, until the user picks
        /// others.
        /// </summary>
        private DateTime _fromDate = DateTime.Now;
        private DateTime _toDate = DateTime.Now;

        private TextView _fromDateTextView;
        private TextView _toDateTextView;

        /// <summary>
        /// Three day patterns (weekday, month, day and year in different orders), from which
        /// CSDateTimeLocale formats both date labels.
        /// </summary>
        private readonly IDateTimeFormat _dayFormat = CSDateTimeLocale.CreateFormat(
            "ddd MMM d, yyyy", "ddd d MMM, yyyy", "ddd yyyy MMM d");

        /// <summary>
        /// Held weakly so the fragment does not keep its host listener alive; once the target is
        /// collected, InvokeListener does nothing.
        /// </summary>
        private WeakReference<IOnRequestHeaderSelection> _onSelection;

        #endregion

        public static TimeOffRequestHeaderFragment CreateInstance(Context context,
            TimeOffEmployeePolicyModel timeOffEmployeePolicyModel)
        {
            var args = new Bundle();
            // The model is stored as a JSON string because a Bundle holds only simple values;
            // OnViewCreated deserializes it.
            args.PutString(EmpPolicyKey, JsonConvert.SerializeObject(timeOffEmployeePolicyModel));

            var fragment = new TimeOffRequestHeaderFragment
            {
                Arguments = args
            };

            return fragment;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_timeoff_request_header, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Expects Arguments from CreateInstance; the policy is used only for the prompt text
            // below.
            var empPolicyJsonString = Arguments.GetString(EmpPolicyKey);
            var timeOffEmployeePolicy = JsonConvert.DeserializeObject<TimeOffEmployeePolicyModel>(empPolicyJsonString);

            view.FindViewById<LinearLayout>(Resource.Id.fromDateGroup).SetOnClickListener(this);
            view.FindViewById<LinearLayout>(Resource.Id.toDateGroup).SetOnClickListener(this);

            var respondTextView = view.FindViewById<TextView>(Resource.Id.tvResponse);
            respondTextView.Text = string.Format(LocalizedStrings.PleaseFillOutTheFollowingInformationToSendYourRequest, 
                timeOffEmployeePolicy.Policy.PolicyName);

            var datesTextView = view.FindViewById<TextView>(Resource.Id.tvDates);
            datesTextView.Text = LocalizedStrings.WhatDatesWillYouBeAwayQuestionMark;

            var fullDaysRb = view.FindViewById<RadioButton>(Resource.Id.rbFullDays);
            fullDaysRb.Text = LocalizedStrings.FullDays;
            var partialDaysRb = view.FindViewById<RadioButton>(Resource.Id.rbPartialDays);
            partialDaysRb.Text = LocalizedStrings.PartialDays;
            fullDaysRb.SetOnClickListener(this);
            partialDaysRb.SetOnClickListener(this);

            var fromDateLabel = view.FindViewById<TextView>(Resource.Id.tvFromDateLabel);
            fromDateLabel.Text = LocalizedStrings.From;
            var toDateLabel = view.FindViewById<TextView>(Resource.Id.tvToDateLabel);
            toDateLabel.Text = LocalizedStrings.To;

            var hoursTitle = view.FindViewById<TextView>(Resource.Id.hoursTitle);
            hoursTitle.Text = LocalizedStrings.HoursSelection;

            var hoursDescription = view.FindViewById<TextView>(Resource.Id.hoursDescription);
            hoursDescription.Text = LocalizedStrings.SelectingFullDaysWillSetEightHoursForEachDayYouWishToTakeOffSelectingPartialDaysWillAllowYouToSelectHowManyHoursYouWishToTakeOffPerDay;

            // The date labels must be found before SetStartDate and SetEndDate run, since both
            // write to them.
            _fromDateTextView = view.FindViewById<TextView>(Resource.Id.tvFromDate);
            _toDateTextView = view.FindViewById<TextView>(Resource.Id.tvToDate);
            // Shows the initial dates and, if a listener is already set, reports them as the first
            // selection.
            SetStartDate(_fromDate);
            SetEndDate(_toDate);
        }
        
        public void OnClick(View v)
        {
            switch (v.Id)
            {
                case Resource.Id.rbFullDays:
                    InvokeListener(l => l.OnRequestDurationSelected(RequestDurationType.FullDays));
                    break;
                case Resource.Id.rbPartialDays:
                    InvokeListener(l => l.OnRequestDurationSelected(RequestDurationType.PartialDays));
                    break;
                case Resource.Id.fromDateGroup:
                    // The dialog opens on the current value and calls SetStartDate with the chosen
                    // date, so the same ordering rules apply as for code-driven changes.
                    var fromDateDialog = Dialogs.PickDate(Context, _fromDate, SetStartDate);
                    fromDateDialog.Show();
                    break;
                case Resource.Id.toDateGroup:
                    var toDateDialog = Dialogs.PickDate(Context, _toDate, SetEndDate);
                    toDateDialog.Show();
                    break;
            }
        }
        
        /// <summary>
        /// Passing null drops the listener; otherwise the existing weak reference is retargeted
        /// rather than replaced.
        /// </summary>
        public void SetOnRequestHeaderSelectionListener(IOnRequestHeaderSelection listener)
        {
            if (listener == null)
            {
                _onSelection = null;
                return;
            }

            if (_onSelection == null)
                _onSelection = new WeakReference<IOnRequestHeaderSelection>(listener);
            else
                _onSelection.SetTarget(listener);
        }

        #region Helper Methods

        /// <summary>
        /// Stores the new start, notifies the listener, and updates its label. A start after the
        /// end also moves the end: picking the 10th while the end is the 8th sets both to the 10th.
        /// The recursion stops at once because SetEndDate then sees equal dates.
        /// </summary>
        private void SetStartDate(DateTime dateTime)
        {
            _fromDate = dateTime;

            InvokeListener(l => l.OnFromDateSet(_fromDate));

            var date = new CSDateTimeLocale(dateTime, App.User.DateTimeFormat).FormattedAs(_dayFormat);
            _fromDateTextView.Text = date;
            if (dateTime > _toDate)
                SetEndDate(dateTime);
        }
        
        /// <summary>
        /// Mirror of SetStartDate: an end before the start pulls the start back to it, so the
        /// listener gets OnToDateSet followed by OnFromDateSet.
        /// </summary>
        private void SetEndDate(DateTime dateTime)
        {
            _toDate = dateTime;

            InvokeListener(l => l.OnToDateSet(_toDate));

            var date = new CSDateTimeLocale(dateTime, App.User.DateTimeFormat).FormattedAs(_dayFormat);
            _toDateTextView.Text = date;
            if (_toDate < _fromDate)
                SetStartDate(_toDate);
        }

        /// <summary>
        /// Runs the action only while a listener is set and still alive; otherwise the event is
        /// dropped.
        /// </summary>
        private void InvokeListener(Action<IOnRequestHeaderSelection> listenerSelector)
        {
            if (_onSelection == null) return;
            if (_onSelection.TryGetTarget(out var listener))
            {
                listenerSelector(listener);
            }
        }

        #endregion
    }
}
