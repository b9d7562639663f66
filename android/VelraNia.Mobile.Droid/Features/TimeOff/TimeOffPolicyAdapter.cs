/*
 * Feeds a RecyclerView that shows one employee's time-off policy. It has a header row with
 * available and requested hours and the current status filter. Below it comes one row per time-off
 * request, or a single empty-state row when there are none. SetData builds a position-keyed
 * dictionary of row models, which ItemCount, GetItemViewType and OnBindViewHolder read, and a
 * parallel list of the source request models lets a row tap be resolved back to its model.
 * RefreshRequestData replaces every row after the header for a new status, AddRequestData appends
 * rows after the existing ones, and taps are published through two Subjects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;

using AndroidX.RecyclerView.Widget;

using VelraNia.Locale.DateTimeLocale;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Extensions;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Models;

using static Android.Views.View;

namespace VelraNia.Mobile.Droid.Features.TimeOff
{
    public class TimeOffPolicyAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Fixed for the adapter's lifetime; supplies the header's hours, the unlimited flag and
        /// the policy icon.
        /// </summary>
        private readonly TimeOffEmployeePolicyModel _empPolicy;
        /// <summary>
        /// Source request models, kept in step with the request rows: replaced on the first build
        /// and on refresh, extended on add. Row taps look models up here by id.
        /// </summary>
        private List<TimeOffRequestModel> _timeOffRequests;
        /// <summary>
        /// Keys are adapter positions, with the header always at key 0. Keys must stay contiguous
        /// from 0 to Count - 1, because ItemCount is the dictionary count and binding indexes it by
        /// position.
        /// </summary>
        private Dictionary<int, ParentItem> _items = new Dictionary<int, ParentItem>();
        /// <summary>
        /// Current status filter, shared by the header button label and the empty-row text. Until a
        /// refresh sets it, it holds the enum's default value.
        /// </summary>
        private CSTimeOffRequestStatus _requestStatus;
        /// <summary>
        /// Short weekday-month-day format shared by every request row's date text.
        /// </summary>
        private readonly IDateTimeFormat _smallDateFormat = CSDateTimeLocale.CreateFormat("ddd MMM d", "ddd d MMM", "ddd MMM d");
        public override int ItemCount => _items.Count;

        public TimeOffPolicyAdapter(
            TimeOffEmployeePolicyModel empPolicy,
            IEnumerable<TimeOffRequestModel> timeOffRequests)
        {
            _timeOffRequests = timeOffRequests.ToList();
            _empPolicy = empPolicy;

            // _requestStatus has not been assigned yet, so the first header carries the enum's
            // default status.
            SetData(_empPolicy, _timeOffRequests, _requestStatus, RequestType.Default);
        }

        /// <summary>
        /// Emits ReqTypeClick each time the header's status button is tapped; subscribers decide
        /// what to show.
        /// </summary>
        public Subject<int> RequestTypeSubject = new Subject<int>();
        public const int ReqTypeClick = 1;

        /// <summary>
        /// Emits ReqTypeDetailsClick paired with the tapped row's request model.
        /// </summary>
        public Subject<(int, TimeOffRequestModel)> RequestClickSubject = new Subject<(int, TimeOffRequestModel)>();
        public const int ReqTypeDetailsClick = 3;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = _items[position];
            switch (holder)
            {
                case HeaderView headerItem:
                    var headerContent = (TimeOffManageHeader)item;
                    // An unlimited policy shows a label instead of an hour balance.
                    if (!_empPolicy.Policy.UnlimitedPto)
                    {
                        // Values of 1 or less take the singular unit, so 0.5 gives "Hr" and 8
                        // gives "Hrs".
                        headerItem.AvailableHours.Text = headerContent.AvailableHours <= 1.0M
                            ? headerContent.AvailableHours.DoubleDigitRounded() + " " + LocalizedStrings.Hr
                            : headerContent.AvailableHours.DoubleDigitRounded() + " " + LocalizedStrings.Hrs;
                    }
                    else
                    {
                        headerItem.AvailableHours.Text = LocalizedStrings.Unlimited;
                    }

                    headerItem.RequestedHours.Text = headerContent.RequestedHours <= 1.0M
                        ? headerContent.RequestedHours.DoubleDigitRounded() + " " + LocalizedStrings.Hr
                        : headerContent.RequestedHours.DoubleDigitRounded() + " " + LocalizedStrings.Hrs;

                    // Reads the adapter's field, not the header model's RequestStatus; SetData
                    // sets both to the same value.
                    headerItem.RequestType.Text = GetStringRequestStatus(_requestStatus);
                    // SetOnClickListener replaces any earlier listener, so rebinding a recycled
                    // holder does not stack handlers.
                    headerItem.RequestType.SetOnClickListener(new OnClickListener(_ => RequestTypeSubject.OnNext(ReqTypeClick)));

                    headerItem.IconText.Text = headerItem.IconText.Resources.GetString(_empPolicy.Policy.Type.GetIconId());
                    break;
                case RequestView requestItem:
                    var policyContent = (TimeOffManageContent)item;
                    // Only the date parts are compared, so a 9:00–17:00 request on one day shows a
                    // single date. A request spanning two days shows "start - end".
                    if (policyContent.Start.Date == policyContent.End.Date)
                    {
                        requestItem.RequestDate.Text = new CSDateTimeLocale(policyContent.Start, App.User.DateTimeFormat, false, false).FormattedAs(_smallDateFormat);
                    }
                    else
                    {
                        var start = new CSDateTimeLocale(policyContent.Start, App.User.DateTimeFormat, false, false).FormattedAs(_smallDateFormat);
                        var end = new CSDateTimeLocale(policyContent.End, App.User.DateTimeFormat, false, false).FormattedAs(_smallDateFormat);
                        requestItem.RequestDate.Text = $"{start} - {end}";
                    }

                    // Blank, empty or null descriptions collapse the view so the row takes no
                    // space for it. The Visible branch is needed because recycled holders may
                    // carry Gone from an earlier row.
                    if (string.IsNullOrEmpty(policyContent.RequestDescription) || string.IsNullOrWhiteSpace(policyContent.RequestDescription))
                    {
                        requestItem.RequestDescription.Visibility = Android.Views.ViewStates.Gone;
                    }
                    else
                    {
                        requestItem.RequestDescription.Visibility = Android.Views.ViewStates.Visible;
                        requestItem.RequestDescription.Text = policyContent.RequestDescription;
                    }

                    requestItem.RequestHours.Text = policyContent.RequestedHours;

                    // The model is looked up by id at tap time from the current list. If no id
                    // matches, a null model is published.
                    requestItem.ItemView.SetOnClickListener(new OnClickListener(_ =>
                    {
                        var timeOffItem = _timeOffRequests.FirstOrDefault(a => a.TimeOffRequestId == policyContent.Id);
                        RequestClickSubject.OnNext((ReqTypeDetailsClick, timeOffItem));
                    }));
                    break;
                case EmptyView emptyView:
                    // The empty message names the active status, or gets an empty string for a
                    // status with no label.
                    emptyView.EmptyText.Text = string.Format(LocalizedStrings.NoValueFound, GetStringRequestStatus(_requestStatus));
                    break;
            }
        }

        /// <summary>
        /// Maps the four known statuses to their localized labels; any other value yields an empty
        /// string.
        /// </summary>
        private string GetStringRequestStatus(CSTimeOffRequestStatus reqStatus)
        {
            switch (reqStatus)
            {
                case CSTimeOffRequestStatus.Pending:
                    return LocalizedStrings.PendingRequests;
                case CSTimeOffRequestStatus.Declined:
                    return LocalizedStrings.DeclinedRequests;
                case CSTimeOffRequestStatus.Approved:
                    return LocalizedStrings.ApprovedRequests;
                case CSTimeOffRequestStatus.Taken:
                    return LocalizedStrings.TakenRequests;
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// Each layout is inflated with attachToRoot false because the RecyclerView attaches the
        /// row itself. View types outside ItemType throw.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(Android.Views.ViewGroup parent, int viewType)
        {
            switch (viewType)
            {
                case ItemType.RequestHeader:
                    var headerRow = Android.Views.LayoutInflater.From(parent.Context).Inflate(Resource.Layout.manage_timeoff_header_row, parent, false);
                    return new HeaderView(headerRow);
                case ItemType.RequestItem:
                    var itemRow = Android.Views.LayoutInflater.From(parent.Context).Inflate(Resource.Layout.manage_timeoff_policy_row, parent, false);
                    return new RequestView(itemRow);
                case ItemType.RequestEmpty:
                    var emptyRow = Android.Views.LayoutInflater.From(parent.Context).Inflate(Resource.Layout.manage_timeoff_empty, parent, false);
                    return new EmptyView(emptyRow);
                default:
                    throw new NotImplementedException($"Unknown view type {viewType} when creating view hold for Time Off policy index.");
            }
        }

        /// <summary>
        /// The Type stored on each row model doubles as the RecyclerView view type.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            var item = _items[position];
            return item.Type;
        }

        /// <summary>
        /// The status is stored before SetData so the rebuilt header and empty row show the new
        /// filter.
        /// </summary>
        public void RefreshRequestData(IEnumerable<TimeOffRequestModel> timeOffRequests, CSTimeOffRequestStatus reqStatus)
        {
            _requestStatus = reqStatus;
            SetData(_empPolicy, timeOffRequests, _requestStatus, RequestType.Refresh);
        }

        /// <summary>
        /// Keeps the current status and appends rows after the existing ones.
        /// </summary>
        public void AddRequestData(IEnumerable<TimeOffRequestModel> timeOffRequests)
        {
            SetData(_empPolicy, timeOffRequests, _requestStatus, RequestType.Add);
        }

        /// <summary>
        /// Rebuilds or extends _items and issues matching change notifications. On the first build
        /// it creates the header at key 0. On Refresh it removes rows 1 and up, then inserts new
        /// ones from key 1. On Add it appends from key Count. It then brings _timeOffRequests into
        /// line with the rows.
        /// </summary>
        private void SetData(TimeOffEmployeePolicyModel empPolicy
            , IEnumerable<TimeOffRequestModel> timeOffRequests
            , CSTimeOffRequestStatus cSTimeOffRequestStatus
            , RequestType requestType)
        {
            var fromRefresh = false;
            var oldCount = 0;
            var newCount = 0;

            // A null dictionary is replaced so the count check below can run.
            if (_items.IsNullOrEmpty())
            {
                _items = new Dictionary<int, ParentItem>();
            }

            // An empty dictionary means the first build, which creates the header row.
            if (_items.Count == 0)
            {
                var header = new TimeOffManageHeader
                {
                    Type = ItemType.RequestHeader,
                    AvailableHours = empPolicy.HoursAvailable,
                    RequestedHours = empPolicy.RequestedHours,
                    RequestStatus = cSTimeOffRequestStatus
                };

                // newCount is still 0 here, so the header lands at key 0.
                _items[newCount] = header;
                _requestStatus = cSTimeOffRequestStatus;
            }
            else
            {
                fromRefresh = true;
                oldCount = _items.Count;
                switch (requestType)
                {
                    case RequestType.Refresh:
                        // Removes every row but the header. With 4 rows, keys 1, 2 and 3 go and
                        // the range (1, 3) is reported removed.
                        for (var i = 1; i < oldCount; i++)
                        {
                            _items.Remove(i);
                        }

                        NotifyItemRangeRemoved(1, oldCount - 1);

                        _requestStatus = cSTimeOffRequestStatus;
                        // The header model is reused with only its status updated, and position 0
                        // is reported changed so it rebinds.
                        var updatedHeader = (TimeOffManageHeader)_items[newCount];
                        updatedHeader.RequestStatus = cSTimeOffRequestStatus;
                        _items[newCount] = updatedHeader;
                        NotifyItemChanged(newCount);
                        break;
                    default:
                        // Add starts after the last row: with 4 rows, newCount becomes 3 and then
                        // 4 after the increment below.
                        newCount = oldCount - 1;
                        break;
                }
            }

            // For the first build and for Refresh this makes the first request row key 1.
            newCount += 1;
            var timeOffRequestList = timeOffRequests;
            if (!timeOffRequestList.IsNullOrEmpty())
            {
                foreach (var timeOffRequest in timeOffRequestList)
                {
                    // Same singular threshold as the header: 1 hour or less gives "Hr".
                    var dayHour = timeOffRequest.HoursTotal <= 1 ? LocalizedStrings.Hr : LocalizedStrings.Hrs;
                    var content = new TimeOffManageContent
                    {
                        RequestDescription = timeOffRequest.Description,
                        Start = timeOffRequest.Start,
                        End = timeOffRequest.End,
                        RequestedHours = timeOffRequest.HoursTotal.DoubleDigitRounded() + " " + dayHour,
                        Type = ItemType.RequestItem,
                        Id = timeOffRequest.TimeOffRequestId
                    };

                    _items[newCount] = content;
                    // Refresh skips per-row notices because one range insert covers all rows
                    // afterward.
                    if (requestType != RequestType.Refresh)
                    {
                        NotifyItemInserted(newCount);
                    }

                    newCount += 1;
                }
            }
            else if (requestType != RequestType.Add)
            {
                // Only the first build or a refresh with no requests gets the empty row; an Add
                // with no requests changes nothing.
                var empty = new TimeOffManageEmpty
                {
                    EmptyText = LocalizedStrings.NoRequestsFound,
                    Type = ItemType.RequestEmpty
                };

                _items[newCount] = empty;
            }

            if (fromRefresh)
            {
                switch (requestType)
                {
                    case RequestType.Refresh:
                        // All rows after the header are new. Three requests give Count 4 and
                        // insert the range (1, 3); an empty row gives (1, 1).
                        NotifyItemRangeInserted(1, _items.Count - 1);
                        break;
                }
            }
            else
            {
                // The first build resets the whole list, after any per-row inserts above.
                NotifyDataSetChanged();
            }

            // Add appends the new models in the same order as the rows just added; otherwise the
            // list is replaced.
            if (requestType == RequestType.Add)
            {
                _timeOffRequests.AddRange(timeOffRequests);
            }
            else
            {
                _timeOffRequests = timeOffRequests.ToList();
            }
        }

        /// <summary>
        /// Chooses how SetData treats existing rows. Default is used only by the constructor on an
        /// empty dictionary.
        /// </summary>
        private enum RequestType
        {
            Refresh,
            Add,
            Default
        }

        /// <summary>
        /// View-type ids returned by GetItemViewType and switched on in OnCreateViewHolder.
        /// </summary>
        public static class ItemType
        {
            public const int RequestHeader = 0;
            public const int RequestItem = 1;
            public const int RequestEmpty = 2;
        }

        /// <summary>
        /// Row model for one request. RequestedHours is preformatted text, and Id matches
        /// TimeOffRequestId for tap lookup.
        /// </summary>
        public class TimeOffManageContent : ParentItem
        {
            public int Id { get; set; }
            public DateTime Start { get; set; }
            public DateTime End { get; set; }
            public string RequestDescription { get; set; }
            public string RequestedHours { get; set; }
        }

        /// <summary>
        /// Header row model; the hours come from the employee policy when the header is first
        /// built.
        /// </summary>
        public class TimeOffManageHeader : ParentItem
        {
            public decimal AvailableHours { get; set; }
            public decimal RequestedHours { get; set; }
            public CSTimeOffRequestStatus RequestStatus { get; set; }
        }

        public class TimeOffManageEmpty : ParentItem
        {
            public string EmptyText { get; set; }
        }

        /// <summary>
        /// Common base that lets _items hold all three row kinds, keyed by view type.
        /// </summary>
        public class ParentItem
        {
            public int Type { get; set; }
        }

        /// <summary>
        /// Holds the header row's views and fills its fixed labels once, when the holder is
        /// created.
        /// </summary>
        public class HeaderView : RecyclerView.ViewHolder
        {
            public Android.Widget.TextView AvailableHours { get; set; }
            public Android.Widget.TextView RequestedHours { get; set; }
            public Android.Widget.Button RequestType { get; set; }
            public Android.Widget.TextView IconText { get; set; }

            public HeaderView(Android.Views.View itemView)
                : base(itemView)
            {
                AvailableHours = itemView.FindViewById<Android.Widget.TextView>(Resource.Id.availableHoursValue);
                RequestedHours = itemView.FindViewById<Android.Widget.TextView>(Resource.Id.requestedHoursValue);
                RequestType = itemView.FindViewById<Android.Widget.Button>(Resource.Id.requestTypeValue);
                // Placeholder label; OnBindViewHolder overwrites it with the current status.
                RequestType.Text = LocalizedStrings.PendingRequests;
                IconText = itemView.FindViewById<Android.Widget.TextView>(Resource.Id.ptoIcon);

                var availableHoursText = itemView.FindViewById<Android.Widget.TextView>(Resource.Id.availableHoursText);
                availableHoursText.Text = LocalizedStrings.Available;

                var requestedHoursText = itemView.FindViewById<Android.Widget.TextView>(Resource.Id.requestedHoursText);
                requestedHoursText.Text = LocalizedStrings.TotalRequested;
            }
        }

        /// <summary>
        /// Holds the date, description and hours views of one request row.
        /// </summary>
        public class RequestView : RecyclerView.ViewHolder
        {
            public Android.Widget.TextView RequestDate { get; set; }
            public Android.Widget.TextView RequestDescription { get; set; }
            public Android.Widget.TextView RequestHours { get; set; }

            public RequestView(Android.Views.View itemView)
                : base(itemView)
            {
                RequestDate = itemView.FindViewById<Android.Widget.TextView>(Resource.Id.policyConDate);
                RequestDescription = itemView.FindViewById<Android.Widget.TextView>(Resource.Id.policyConDescription);
                RequestHours = itemView.FindViewById<Android.Widget.TextView>(Resource.Id.policyConHours);
            }
        }

        /// <summary>
        /// Holds the single message view of the empty row.
        /// </summary>
        public class EmptyView : RecyclerView.ViewHolder
        {
            public Android.Widget.TextView EmptyText { get; set; }

            public EmptyView(Android.Views.View itemView)
                : base(itemView)
            {
                EmptyText = itemView.FindViewById<Android.Widget.TextView>(Resource.Id.manageTimeoffEmptyText);
                // Default text, replaced on bind by the status-specific message.
                EmptyText.Text = LocalizedStrings.NoRequestsFound;
            }
        }
    }
}
