/*
 * Binds a holiday row in the time-off request list: a fixed "Holiday" title, the parent request's
 * policy name as the description, and the day's minutes shown as hours and minutes.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Extensions;
using VelraNia.Mobile.UI.Models;
using System;

namespace VelraNia.Mobile.Droid.Features.TimeOff.TimeOffRequest
{
    public class TimeOffRequestHolidayViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
    {
        #region Private Variables

        private readonly TextView _policyName;
        private readonly TextView _description;
        private readonly TextView _duration;

        #endregion

        public TimeOffRequestHolidayViewHolder(View v) : base(v)
        {
            _policyName = v.FindViewById<TextView>(Resource.Id.textViewPolicyName);
            _description = v.FindViewById<TextView>(Resource.Id.textViewPolicyDescription);
            _duration = v.FindViewById<TextView>(Resource.Id.textViewHoursAvailabilityTaken);
        }
        
        /// <summary>
        /// The description row is hidden when the policy name is blank, so no empty line is left in
        /// the layout.
        /// </summary>
        public void SetModel(TimeOffRequestDayModel timeoffRequestDayModel)
        {
            var request = timeoffRequestDayModel.Parent;
            _policyName.Text = LocalizedStrings.Holiday;
            _description.Text = request.Policy.PolicyName;
            _description.Visibility = String.IsNullOrWhiteSpace(_description.Text) ? 
                ViewStates.Gone : ViewStates.Visible;
            _duration.Text = timeoffRequestDayModel.Minutes.GetHoursMinutesString();
        }
    }
}
