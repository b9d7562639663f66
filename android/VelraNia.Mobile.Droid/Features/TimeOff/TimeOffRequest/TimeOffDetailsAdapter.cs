/*
 * Feeds a RecyclerView with a read-only breakdown of a time-off request. The constructor turns the
 * request into a dictionary keyed by adapter position: the request header sits at position 0 and
 * each requested day follows it. GetItemViewType returns the stored item's ItemType, and
 * OnCreateViewHolder inflates the matching layout from that value. OnBindViewHolder casts the item
 * to the type its holder implies and fills in dates, hours, the remaining balance, the description
 * and a coloured status badge with the manager's response. The list is built once and never
 * changes afterwards.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using VelraNia.Locale.DateTimeLocale;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Models;
using VelraNia.Mobile.Extensions;

namespace VelraNia.Mobile.Droid.Features.TimeOff.TimeOffRequest
{
    public class TimeOffDetailsAdapter : RecyclerView.Adapter
    {
        readonly TimeOffRequestModel _timeOffRequestModel;
        readonly TimeOffEmployeePolicyModel _employeePolicyModel;
        readonly bool _isRequest;

        /// <summary>
        /// Keys run 0..n with no gaps, so a key always equals the adapter position and Count equals
        /// ItemCount.
        /// </summary>
        Dictionary<int, ItemParent> _items = new Dictionary<int, ItemParent>();

        /// <summary>
        /// Short weekday-and-date pattern for each day row; the three variants differ only in the
        /// order of month and day.
        /// </summary>
        readonly IDateTimeFormat _dateTimeFormat = CSDateTimeLocale.CreateFormat(
            "ddd M/d", "ddd d/M", "ddd M/d");

        /// <summary>
        /// Long pattern including the year, used for the header's start and end dates.
        /// </summary>
        readonly IDateTimeFormat _dayFormat = CSDateTimeLocale.CreateFormat(
            "ddd MMM d, yyyy", "ddd d MMM, yyyy", "ddd yyyy MMM d");

        public TimeOffDetailsAdapter(TimeOffRequestModel timeOffRequestModel, TimeOffEmployeePolicyModel employeePolicyModel, bool isRequest)
        {
            _timeOffRequestModel = timeOffRequestModel;
            _employeePolicyModel = employeePolicyModel;
            _isRequest = isRequest;
            // Items are built here so that ItemCount is already correct before the RecyclerView
            // first queries the adapter.
            SetData();
        }

        /// <summary>
        /// The header takes position 0, and TimeOffDays follow in enumeration order from position
        /// 1. For example, a request with three days gets keys 0–3 and an ItemCount of 4. Because
        /// position is incremented after each Add, Dictionary.Add never meets a duplicate key.
        /// </summary>
        void SetData()
        {
            var header = new ItemHeader()
            {
                Description = _timeOffRequestModel.Description,
                Response = _timeOffRequestModel.Response,
                End = _timeOffRequestModel.End,
                PolicyName = _employeePolicyModel.Policy.PolicyName,
                Start = _timeOffRequestModel.Start,
                TotalHours = _timeOffRequestModel.HoursTotal,
                ItemType = ItemDetailsType.RequestHeader,
                Status = _timeOffRequestModel.Status
            };

            var position = 0;
            _items.Add(position++, header);
            foreach (var day in _timeOffRequestModel.TimeOffDays)
            {
                var Days = new ItemDays()
                {
                    Start = day.Start,
                    End = day.End,
                    ItemType = ItemDetailsType.RequestDays
                };
                _items.Add(position++, Days);
            }
        }


        public override int ItemCount => _items.Count;

        /// <summary>
        /// The holder's type decides which item cast applies. That type was chosen in
        /// OnCreateViewHolder from GetItemViewType for the same position, so a header holder always
        /// receives an ItemHeader.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {

            var item = _items[position];

            if (holder is DetailsHeaderView dhv)
            {
                var itemHeader = (ItemHeader)item;

                // Totals of 1 or less, including 0 and fractions such as 0.5, use the singular
                // label; for example, 8 uses the plural.
                var hourText = itemHeader.TotalHours <= 1M ? LocalizedStrings.Hour : LocalizedStrings.Hours;

                dhv.Start.Text = new CSDateTimeLocale(itemHeader.Start, App.User.DateTimeFormat, false, false)
                    .FormattedAs(_dayFormat);
                dhv.End.Text = new CSDateTimeLocale(itemHeader.End, App.User.DateTimeFormat, false, false)
                    .FormattedAs(_dayFormat);
                dhv.TotalHours.Text = string.Format(LocalizedStrings.RequestForBracketBracket, itemHeader.TotalHours.DoubleDigitRounded(), hourText);

                // The balance after the request shows only while creating a new request against a
                // limited policy. For example, 40 remaining minus a 16-hour request shows 24. A
                // request larger than the balance gives a negative value.
                if (_isRequest && !_employeePolicyModel.Policy.UnlimitedPto)
                {
                    dhv.RemainingHours.Text = string.Format(LocalizedStrings.HoursRemainingAfterRequestParenthesesParentheses, (_employeePolicyModel.HoursRemaining - itemHeader.TotalHours).DoubleDigitRounded());
                    dhv.RemainingHours.Visibility = ViewStates.Visible;
                }
                else dhv.RemainingHours.Visibility = ViewStates.Gone;

                // Both branches set visibility explicitly, so a recycled holder never keeps the
                // state of an earlier bind.
                if (string.IsNullOrWhiteSpace(itemHeader.Description))
                {
                    dhv.Description.Visibility = ViewStates.Gone;
                    dhv.DescriptionLabel.Visibility = ViewStates.Gone;
                }
                else
                {
                    dhv.Description.Text = itemHeader.Description;
                    dhv.Description.Visibility = ViewStates.Visible;
                    dhv.DescriptionLabel.Visibility = ViewStates.Visible;
                }

                // A request id of 0 is treated as not yet saved. The status badge is hidden and no
                // response is shown.
                if (_timeOffRequestModel.TimeOffRequestId != 0)
                {
                    dhv.Status.Visibility = ViewStates.Visible;
                    switch (itemHeader.Status)
                    {
                        // A status not listed here leaves the badge visible with its current text
                        // and colours, and response visibility is left unchanged.
                        default:
                            return;

                        case CSTimeOffRequestStatus.Approved:
                            SetStatus(Resource.Color.csGreen_RB2, Resource.Color.csWhite, LocalizedStrings.Approved, dhv);
                            SetResponse(itemHeader.Response, dhv);
                            return;

                        // A pending request always hides the response, even if the model carries
                        // response text.
                        case CSTimeOffRequestStatus.Pending:
                            SetStatus(Resource.Color.csOrange_RB36, Resource.Color.csBlack, LocalizedStrings.Pending, dhv);
                            SetResponse(null, dhv);
                            return;

                        case CSTimeOffRequestStatus.Declined:
                            // Declined is the only status that uses dark red text on the badge;
                            // the others use white or black.
                            SetStatus(Resource.Color.csRed_RB8, Resource.Color.csDarkRed_RF, LocalizedStrings.Declined,  dhv);
                            SetResponse(itemHeader.Response, dhv);
                            return;

                        case CSTimeOffRequestStatus.Taken:
                            SetStatus(Resource.Color.csGreen_RB2, Resource.Color.csWhite, LocalizedStrings.Taken, dhv);
                            SetResponse(itemHeader.Response, dhv);
                            return;
                    }
                }
                else
                {
                    dhv.Status.Visibility = ViewStates.Gone;
                    SetResponse(null, dhv);
                }
            }
            else if (holder is DetailsDaysView ddv)
            {
                var itemDays = (ItemDays)item;

                // Each day row shows its date, start time and length, all derived from that day's
                // Start and End.
                ddv.StartDate.Text = new CSDateTimeLocale(itemDays.Start, App.User.DateTimeFormat, false, false)
                    .FormattedAs(_dateTimeFormat);
                // Formatting with the invariant culture makes the time and AM/PM marker
                // independent of the device locale.
                ddv.StartTime.Text = itemDays.Start.ToString("h:mm tt", System.Globalization.CultureInfo.InvariantCulture);
                // The length is a double computed from the time span. For example, 9:00 to 13:30
                // gives 4.5 and shows the plural label, while 1 or less uses the singular.
                var totalHours = (itemDays.End - itemDays.Start).TotalHours;
                ddv.Hours.Text = totalHours <= 1 ? $"{totalHours} {LocalizedStrings.Hr}" : $"{totalHours} {LocalizedStrings.Hrs}";

                var textColor = Utils.GetResourceColor(ddv.ItemView.Context, Resource.Color.csBlack);

                // These Buttons are used as read-only labels here, with clicks turned off and the
                // text forced to black.
                ddv.Hours.Clickable = false;
                ddv.Hours.SetTextColor(textColor);
                ddv.StartTime.Clickable = false;
                ddv.StartTime.SetTextColor(textColor);

                return;
            }
        }

        /// <summary>
        /// The returned value must be one of the ItemDetailsType constants, or OnCreateViewHolder
        /// will throw.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            var item = _items[position];

            return item.ItemType;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            switch (viewType)
            {
                case ItemDetailsType.RequestHeader:
                    var headerView = LayoutInflater.From(parent.Context)
                        .Inflate(Resource.Layout.timeoff_request_details_header, parent, false);
                    return new DetailsHeaderView(headerView);

                case ItemDetailsType.RequestDays:
                    var dayView = LayoutInflater.From(parent.Context)
                        .Inflate(Resource.Layout.timeoff_request_details_day, parent, false);
                    return new DetailsDaysView(dayView);

                default:
                    // Any view type outside ItemDetailsType ends up here.
                    throw new NotImplementedException($"Cannot find {viewType} case in Timeoff DetailsAdapter");
            }
        }

        public class ItemParent
        {
            /// <summary>
            /// Holds an ItemDetailsType constant, which doubles as the RecyclerView view type.
            /// </summary>
            public int ItemType { get; set; }
        }

        public class ItemHeader : ItemParent
        {
            public string PolicyName { get; set; }
            public DateTime Start { get; set; }
            public DateTime End { get; set; }
            public string Description { get; set; }
            public string Response { get; set; }
            public decimal TotalHours { get; set; }
            public CSTimeOffRequestStatus Status { get; set; }
        }

        public class ItemDays : ItemParent
        {
            public DateTime Start { get; set; }
            public DateTime End { get; set; }
        }

        /// <summary>
        /// Looks up every header view once per holder and sets the fixed label texts at creation,
        /// so binding only touches the data-dependent views.
        /// </summary>
        public class DetailsHeaderView : RecyclerView.ViewHolder
        {
            public TextView Start { get; set; }
            public TextView End { get; set; }
            public TextView DescriptionLabel { get; set; }
            public TextView Description { get; set; }
            public TextView ResponseLabel { get; set; }
            public TextView Response { get; set; }
            public TextView TotalHours { get; set; }
            public TextView RemainingHours { get; set; }
            public TextView Status { get; set; }

            public DetailsHeaderView(View itemView) : base(itemView)
            {
                Start = itemView.FindViewById<TextView>(Resource.Id.txt_start_date);
                End = itemView.FindViewById<TextView>(Resource.Id.txt_end_data);
                DescriptionLabel = itemView.FindViewById<TextView>(Resource.Id.txt_description_label);
                DescriptionLabel.Text = LocalizedStrings.Description;
                Description = itemView.FindViewById<TextView>(Resource.Id.txt_description);
                TotalHours = itemView.FindViewById<TextView>(Resource.Id.txt_hours);
                Status = itemView.FindViewById<TextView>(Resource.Id.txt_status);
                Response = itemView.FindViewById<TextView>(Resource.Id.txt_response);
                RemainingHours = itemView.FindViewById<TextView>(Resource.Id.txt_hours_remaining);
                ResponseLabel = itemView.FindViewById<TextView>(Resource.Id.txt_response_label);
                ResponseLabel.Text = LocalizedStrings.ManagerResponse;
                var fromLabel = itemView.FindViewById<TextView>(Resource.Id.txt_content_start_label);
                fromLabel.Text = LocalizedStrings.From;
                var toLabel = itemView.FindViewById<TextView>(Resource.Id.txt_content_start_time_label);
                toLabel.Text = LocalizedStrings.To;
            }
        }

        /// <summary>
        /// Day-row holder; the start time and hours are Buttons that the bind makes non-clickable.
        /// </summary>
        public class DetailsDaysView : RecyclerView.ViewHolder
        {
            public TextView StartDate { get; set; }
            public Button StartTime { get; set; }
            public Button Hours { get; set; }

            public DetailsDaysView(View itemView) : base(itemView)
            {
                StartDate = itemView.FindViewById<TextView>(Resource.Id.txt_time_off_detail_day);
                StartTime = itemView.FindViewById<Button>(Resource.Id.txt_time_off_detail_start_time);
                Hours = itemView.FindViewById<Button>(Resource.Id.txt_time_off_detail_hours);
            }
        }

        /// <summary>
        /// Both colour arguments are colour resource ids resolved against the holder's context. The
        /// background is applied as a tint, so the shape of the view's existing background is kept
        /// while its colour changes.
        /// </summary>
        static void SetStatus(int bgColor, int textColor, string text, DetailsHeaderView holder)
        {
            var bColor = ContextCompat.GetColorStateList(holder.ItemView.Context, bgColor);
            AndroidX.Core.View.ViewCompat.SetBackgroundTintList(holder.Status, bColor);
            var tColor = ContextCompat.GetColor(holder.ItemView.Context, textColor);
            holder.Status.SetTextColor(new Color(tColor));
            holder.Status.Text = text;
        }

        /// <summary>
        /// A null or whitespace-only response hides both the label and the text; otherwise both are
        /// shown with the text.
        /// </summary>
        static void SetResponse(string text, DetailsHeaderView holder)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                holder.Response.Visibility = ViewStates.Gone;
                holder.ResponseLabel.Visibility = ViewStates.Gone;
            }
            else
            {
                holder.Response.Visibility = ViewStates.Visible;
                holder.ResponseLabel.Visibility = ViewStates.Visible;
                holder.Response.Text = text;
            }
        }

        /// <summary>
        /// These values are the view types passed between GetItemViewType and OnCreateViewHolder.
        /// </summary>
        public static class ItemDetailsType
        {
            public const int RequestHeader = 0;
            public const int RequestDays = 1;
        }
    }
}
