/*
 * Binds one time-off day row: the policy name, a status badge, the day's start and end times, an
 * optional description, a policy-type label and a details button. Colors and badge text are chosen
 * from the parent request's status, and any status other than approved, pending or declined throws
 * during binding. TimeSubjectArgs is a separate plain holder of an hour and a minute count.
 */
using System;
using System.Collections.Generic;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.View;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Models;

namespace VelraNia.Mobile.Droid.Features.TimeOff.TimeOffRequest
{
    public class TimeOffRequestItemViewHolder : RecyclerView.ViewHolder
    {
        private readonly TextView _policyName;
        private readonly TextView _duration;
        private readonly TextView _statusIcon;
        private readonly TextView _description;
        private readonly Button _viewDetailsBtn;
        private readonly TextView _typeIcon;
        /// <summary>
        /// Maps policy types to string resources for the type badge; a type not listed leaves the
        /// badge text as it was.
        /// </summary>
        private readonly IDictionary<CSTimeOffPolicyType, int> _policyTypeTextMap = new Dictionary<CSTimeOffPolicyType, int>
        {
            {CSTimeOffPolicyType.Unpaid, Resource.String.time_off_policy_type_unpaid_icon_text},
            {CSTimeOffPolicyType.Holiday, Resource.String.time_off_policy_type_holiday_icon_text},
            {CSTimeOffPolicyType.Paid, Resource.String.time_off_policy_type_paid_icon_text},
            {CSTimeOffPolicyType.Required, Resource.String.time_off_policy_type_required_icon_text}
        };

        public TimeOffRequestItemViewHolder(View v) : base(v)
        {
            _policyName = v.FindViewById<TextView>(Resource.Id.time_off_policy_name);
            _duration = v.FindViewById<TextView>(Resource.Id.time_off_policy_duration);
            _statusIcon = v.FindViewById<TextView>(Resource.Id.status_icon);
            _viewDetailsBtn = v.FindViewById<Button>(Resource.Id.time_off_policy_view_details_btn);
            _description = v.FindViewById<TextView>(Resource.Id.time_off_policy_description);
            _typeIcon = v.FindViewById<TextView>(Resource.Id.type_icon);
            
            // The button label does not vary by row, so it is set once per holder.
            _viewDetailsBtn.Text = LocalizedStrings.ViewDetails;
        }

        /// <summary>
        /// Most fields come from the parent request (tord.Parent), but the start and end times are
        /// the day's own. The click listener is replaced on every bind, so a recycled holder acts
        /// on the row it currently shows.
        /// </summary>
        public void SetModel(TimeOffRequestDayModel tord, View.IOnClickListener detailsClickListener)
        {
            var tor = tord.Parent;
            // GetColors returns (light, dark); the badge text takes the dark shade and its
            // background tint the light one. For example, Approved gives light_mint_dark text on a
            // light_mint tint.
            var (color, secondaryColor) = GetColors(tor);
            var mainColor = ContextCompat.GetColorStateList(ItemView.Context, secondaryColor);
            var secondaryColors = ContextCompat.GetColorStateList(ItemView.Context, color);

            _policyName.Text = tor.Policy.PolicyName;
            _statusIcon.Text = GetStatusIconResource(tor);
            _statusIcon.SetTextColor(mainColor);
            ViewCompat.SetBackgroundTintList(_statusIcon, secondaryColors);
            _duration.Text = GetStartAndEnd(tord);
            _description.Text = tor.Description;
            // A null or whitespace description collapses the view so no blank gap is left.
            _description.Visibility = string.IsNullOrWhiteSpace(tor.Description) ? ViewStates.Gone : ViewStates.Visible;
            if (_policyTypeTextMap.TryGetValue(tor.Policy.Type, out var resourceId)) {
                _typeIcon.Text = _typeIcon.Resources.GetString(resourceId);
            }
            _viewDetailsBtn.SetOnClickListener(detailsClickListener);
        }

        private string GetStartAndEnd(TimeOffRequestDayModel tord)
        {
            // Both ends use the user's date-time format and keep only the time part, giving one
            // day's range such as "start - end".
            var start = new Locale.DateTimeLocale.CSDateTimeLocale(tord.Start, Core.App.User.DateTimeFormat, false, false).Time;
            var end = new Locale.DateTimeLocale.CSDateTimeLocale(tord.End, Core.App.User.DateTimeFormat, false, false).Time;
            return $"{start} - {end}";
        }

        /// <summary>
        /// The first value is the light fill shade and the second the darker text shade, chosen per
        /// status.
        /// </summary>
        private (int, int) GetColors(TimeOffRequestModel tor)
        {
            switch(tor.Status)
            {
                case CSTimeOffRequestStatus.Approved:
                    return (Resource.Color.light_mint, Resource.Color.light_mint_dark);
                case CSTimeOffRequestStatus.Pending:
                    return (Resource.Color.light_lavender, Resource.Color.light_lavender_dark);
                case CSTimeOffRequestStatus.Declined:
                    return (Resource.Color.light_pink, Resource.Color.light_pink_dark);
                default:
                    throw new ArgumentException($"Unknown request status type '{tor.Status}'.");
            }
        }

        private string GetStatusIconResource(TimeOffRequestModel tor)
        {
            switch(tor.Status)
            {
                case CSTimeOffRequestStatus.Approved:
                    return LocalizedStrings.Approved;
                case CSTimeOffRequestStatus.Pending:
                    return LocalizedStrings.Pending;
                case CSTimeOffRequestStatus.Declined:
                    return LocalizedStrings.Declined;
                default:
                    throw new ArgumentException($"Unknown request status type '{tor.Status}'.");
            }
        }
    }

    /// <summary>
    /// Plain holder for an hour of day and a minute count; the constructor stores both values
    /// without checking their range.
    /// </summary>
    public class TimeSubjectArgs
    {
        public int HourOfDay { get; set; }

        public int Minutes { get; set; }

        public TimeSubjectArgs(int hourOfDay, int minutes)
        {
            HourOfDay = hourOfDay;
            Minutes = minutes;
        }
    }
}
