/*
 * A RecyclerView adapter that shows one timesheet list: clock events and approved time-off days,
 * grouped by calendar day, with a header row for each day. SetItems builds a dictionary keyed by
 * position on a thread-pool task, swaps it in, and then refreshes the list. GetItemViewType,
 * OnCreateViewHolder and OnBindViewHolder map each entry to one of four layouts through the
 * ViewType constants. Clock-event rows wire View Details and Edit buttons, which start activities
 * from the parent fragment after checking permissions and access flags.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Locale.DateTimeLocale;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Timesheets;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Extensions;
using VelraNia.Mobile.UI.Models;
using AndroidX.Fragment.App;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Features.TimeOff.TimeOffRequest;
using VelraNia;
using CSApprovalStatus = VelraNia.Mobile.Models.CSApprovalStatus;

namespace VelraNia.Mobile.Droid.Features.TimeSheets
{
    public class TimeSheetsIndexRecyclerAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Editing needs this flag to be true and also at least one edit flag in
        /// _timesheetsAccessControl.
        /// </summary>
        private readonly bool _canEdit;
        /// <summary>
        /// Checked by the Edit button for EditOthers or EditOwn, and passed on unchanged to the
        /// details and edit activities.
        /// </summary>
        private readonly TimesheetsAccessControl _timesheetsAccessControl;
        /// <summary>
        /// The fragment that starts the details and edit activities from the button handlers.
        /// </summary>
        private readonly Fragment _parent;

        /// <summary>
        /// SetItems numbers keys 0 to Count-1 with no gaps, so the dictionary count matches the
        /// valid positions.
        /// </summary>
        public override int ItemCount => _items.Count;

        /// <summary>
        /// Expected to be set by the constructor's ServiceInjector.InjectProperties call. It is
        /// used for permission checks and, inside SetItems, for the user's date-time format.
        /// </summary>
        [Inject]
        private IEmployeeService _employeeService { get; set; }

        /// <summary>
        /// Records the edit tap as an event before any permission check runs.
        /// </summary>
        [Inject]
        private IReportingService _reportingService { get; set; }

        /// <summary>
        /// Replaced as a whole by SetItems and Clear rather than changed in place.
        /// </summary>
        private Dictionary<int, ListItemModel> _items = new Dictionary<int, ListItemModel>();
        /// <summary>
        /// Passed to FormattedAs when building the date part of each day's group key.
        /// </summary>
        private readonly IDateTimeFormat _selectedWeekFormat = CSDateTimeLocale.CreateFormat("MMM d", "d MMM", "MMM d");

        public TimeSheetsIndexRecyclerAdapter(Fragment parent, bool canEdit, TimesheetsAccessControl timesheetAccessControl)
        {
            // Runs before anything else so the injected services are in place before binding or
            // SetItems can use them.
            ServiceInjector.InjectProperties(this);

            _canEdit = canEdit;
            _timesheetsAccessControl = timesheetAccessControl;
            _parent = parent;
        }

        /// <summary>
        /// This is async void, so the item lookup and the first text fields happen at once. Every
        /// statement after the awaited permission check, including the other icons and both click
        /// listeners, runs only when that check completes.
        /// </summary>
        public override async void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The position must be a key in _items, or the indexer throws.
            var item = _items[position];

            // The type tested here matches the ViewType that GetItemViewType reported for the same
            // item, so each cast matches the holder that OnCreateViewHolder built.
            if (item is ClockEventHeader ce)
            {
                var headerHolder = (HeaderViewHolder)holder;
                headerHolder.Header.Text = ce.Date;
            }
            else if (item is ClockEventDetails details)
            {
                var detailsHolder = (DetailsViewHolder)holder;
                detailsHolder.Job.Text = details.Job;
                detailsHolder.Task.Text = details.Task;
                detailsHolder.Duration.Text = details.Duration;
                detailsHolder.StartAndEnd.Text = details.StartAndEnd;
                // Because && short-circuits, the ViewExceptions permission is queried only when
                // the row has unresolved exceptions. Otherwise the icon is hidden.
                detailsHolder.ExceptionsIcon.Visibility = details.HasExceptions && await _employeeService.IsPermitted(Permission.ViewExceptions) ? ViewStates.Visible : ViewStates.Gone;
                detailsHolder.BreaksIcon.Visibility = details.HasBreaks ? ViewStates.Visible : ViewStates.Gone;
                detailsHolder.AttachmentsIcon.Visibility = details.HasAttachments ? ViewStates.Visible : ViewStates.Gone;
                detailsHolder.NotesIcon.Visibility = details.HasNotes ? ViewStates.Visible : ViewStates.Gone;
                detailsHolder.EditsIcon.Visibility = details.HasEdits ? ViewStates.Visible : ViewStates.Gone;
                // A new listener is set on every bind, replacing the one left on a recycled
                // holder, so each tap uses this row's details.
                detailsHolder.DetailsBtn.SetOnClickListener(new OnClickListener(async v => {
                    var canViewClientNames = await _employeeService.IsPermitted(Permission.ViewClientNames);

                    // The third argument is the negated permission: true means client names should
                    // be hidden.
                    var intent = TimeSheetsDetailsActivity.Create(v.Context, details.Model, !canViewClientNames, _timesheetsAccessControl);
                    _parent.StartActivity(intent);
                }));
                detailsHolder.EditBtn.SetOnClickListener(new OnClickListener(v => {
                    _reportingService.Event("Edit Timesheet Shift button tapped");

                    // Both conditions must hold. For example, with _canEdit true but neither
                    // EditOthers nor EditOwn set, the code skips to the permission-denied alert.
                    if (_canEdit && (_timesheetsAccessControl.HasFlag(TimesheetsAccessControl.EditOthers) ||
                                      _timesheetsAccessControl.HasFlag(TimesheetsAccessControl.EditOwn)))
                    {
                        // An approved shift cannot be edited even by a permitted user. The alert
                        // is shown and no activity starts.
                        if (details.Approvals == CSApprovalStatus.Approved)
                        {
                            Dialogs.SimpleAlert(v.Context, LocalizedStrings.CannotEditTime, LocalizedStrings.TimeYouAreTryingToEditIsAlreadyApprovedByYourAdmin).Show();
                            return;
                        }

                        // The employee id comes from the clock event model itself.
                        var intent = EditActivity.GetTimeSheetEditIntent(v.Context, details.Model, details.Model.EmployeeId, _timesheetsAccessControl);
                        _parent.StartActivity(intent);
                        return;
                    }
                    Dialogs.SimpleAlert(v.Context, LocalizedStrings.PermissionDenied, LocalizedStrings.YouDoNotHavePermissionToMakeChangesThisIsSetByYourEmployerOrEmployeeAdminAndCannotBeChangedHere).Show();
                }));
            }
            else if (item is TimeOffRequestDetails det)
            {
                var h = (TimeOffRequestItemViewHolder)holder;
                // The click listener gets the id of the owning request through DayModel.Parent,
                // which SetItems assigns.
                h.SetModel(det.DayModel, new TimeOffRequestItemClickListener(det.DayModel.Parent.TimeOffRequestId));
            }
            else if (item is TimeOffRequestHoliday holiday)
            {
                var h = (TimeOffRequestHolidayViewHolder)holder;
                h.SetModel(holiday.DayModel);
            }
        }

        public override int GetItemViewType(int position)
        {
            var item = _items[position];
            // Each model's ViewType override chooses which branch OnCreateViewHolder takes.
            return item.ViewType;
        }

        public void Clear()
        {
            // The refresh is skipped when there is nothing to remove.
            if (!_items.IsNullOrEmpty())
            {
                _items = new Dictionary<int, ListItemModel>();
                NotifyDataSetChanged();
            }
        }

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
            // The cases are the four ListItemModel constants. Any other value throws.
            switch (viewType)
            {
                case ListItemModel.ViewTypeHeader:
                    var v1 = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.timesheets_index_item_header, parent, false);
                    return new HeaderViewHolder(v1);
                case ListItemModel.ViewTypeClockEventDetails:
                    var v2 = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.timesheets_index_item, parent, false);
                    return new DetailsViewHolder(v2);
                case ListItemModel.ViewTypeTimeOffRequestDetails:
                    var v3 = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.time_off_request_item, parent, false);
                    return new TimeOffRequestItemViewHolder(v3);
                case ListItemModel.ViewTypeTimeOffHolidayDetails:
                    var v4 = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.time_off_request_holiday_item, parent, false);
                    return new TimeOffRequestHolidayViewHolder(v4);
                default:
                    throw new ArgumentOutOfRangeException($"Unknown view type {viewType} when creating view holder for timesheets" );
            }    
		}

        /// <summary>
        /// The items are built inside Task.Run. When the caller awaits this from the UI thread, the
        /// _items assignment and NotifyDataSetChanged run back on that thread.
        /// </summary>
        public async Task SetItems(IEnumerable<ClockEventModel> clockEvents, IEnumerable<TimeOffRequestModel> timeOffRequests)
        {
            _items = await Task.Run(() =>
            {
                // This is a lazy query. It runs inside the Task.Run body when the grouping below
                // is enumerated.
                var clockEventsDetails = clockEvents.Select(ce =>
                {
                    // Duration text shows billable minutes only. For example, 90 billable minutes
                    // becomes a 1 hour 30 minute TimeSpan before formatting.
                    var timespan = TimeSpan.FromMinutes(ce.MinutesBillable);
                    var detail = new ClockEventDetails {
                        Model = ce,
                        HasAttachments = !ce.Attachments.IsNullOrEmpty(),
                        HasNotes = !string.IsNullOrEmpty(ce.Notes),
                        HasExceptions = ce.Exceptions != null && ce.Exceptions.Any(a => !a.DateResolved.HasValue),
                        HasBreaks = !ce.Breaks.IsNullOrEmpty(),
                        HasEdits = !ce.Edits.IsNullOrEmpty(),
                        ClockEventId = ce.ClockEventId,
                        Duration = timespan.GetHourMinuteString(),
                        Job = ce.JobName,
                        Task = ce.TaskName,
                        StartAndEnd = ce.Start.DateTime.GetShortTimeString() + " - " + ce.End.DateTime.GetShortTimeString(),
                        EmployeeName = ce.EmployeeName,
                        EmployeeColor = ce.EmployeeColor,
                        Approvals = ce.CurrentStatus
                    };
                    return detail;
                });
                // Approved requests are split by whether their policy type is Holiday. Requests in
                // any other status are left out of the list.
                var timeOffPolicyTypeHolidayHashSet = new HashSet<CSTimeOffPolicyType>() { CSTimeOffPolicyType.Holiday };
                // Each approved non-holiday request expands into one row per time-off day. A null
                // TimeOffDays gives no rows, because EmptyIfNull returns an empty sequence for it.
                var requestsDetails = timeOffRequests
                                                    .Where(tor => tor.Status == CSTimeOffRequestStatus.Approved && !timeOffPolicyTypeHolidayHashSet.Contains(tor.Policy.Type))
                                                    .SelectMany(_ => _.TimeOffDays.EmptyIfNull().Select(tod =>
                                                    {
                                                        // This sets Parent on the caller's day models.
                                                        // OnBindViewHolder later reads
                                                        // Parent.TimeOffRequestId for the click listener.
                                                        tod.Parent = _;
                                                        return tod;
                                                    })).Select(tor => new TimeOffRequestDetails { DayModel = tor });
                var requestsDetailsHoliday = timeOffRequests
                                                     .Where(tor => tor.Status == CSTimeOffRequestStatus.Approved && timeOffPolicyTypeHolidayHashSet.Contains(tor.Policy.Type))
                                                     .SelectMany(_ => _.TimeOffDays.EmptyIfNull().Select(tod =>
                                                     {
                                                         // Same as the non-holiday case. The holiday layout's
                                                         // binding takes only the day model.
                                                         tod.Parent = _;
                                                         return tod;
                                                     })).Select(tor => new TimeOffRequestHoliday { DayModel = tor });
                // The three sequences are merged under their common base, sorted by Start, and
                // grouped by a weekday-plus-date label. GroupBy keeps groups in order of first
                // appearance, so days appear in date order and rows inside a day stay sorted.
                var grouped = clockEventsDetails.Concat<ListItemModelStart>(requestsDetails).Concat(requestsDetailsHoliday).OrderBy(a => a.Start).GroupBy(a => {
                    return a.Start.DayOfWeek.GetDayOfWeekString() + " " + new CSDateTimeLocale(a.Start,
                                        _employeeService.User.DateTimeFormat).FormattedAs(_selectedWeekFormat);
                });

                var items = new Dictionary<int, ListItemModel>();

                // Keys run 0 to Count-1. For example, groups of two items and one item give header
                // 0, items 1 and 2, header 3, item 4, and a count of 5.
                var i = 0;
                foreach (var _ in grouped)
                {
                    // The day total mixes billable minutes for clock events with the rounded
                    // time-off duration for day rows, for example 240 + 225 = 465 minutes.
                    var sum = _.Sum(a => a.Minutes);
                    var groupHoursAndMins = TimeSpan.FromMinutes(sum);
                    var header = _.Key + " (" + groupHoursAndMins.GetDayHourMinuteString() + ")";
                    // Each header takes the key before its group's items, so it appears above
                    // them.
                    items.Add(i++, new ClockEventHeader() { Date = header});
                    foreach (var a in _)
                    {
                        items.Add(i++, a);
                    }
                }

                return items;
            });

            // The whole data set is reported as changed, because _items was replaced rather than
            // edited.
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Holds the single label used for a day header.
        /// </summary>
        private class HeaderViewHolder : RecyclerView.ViewHolder
        {
            public TextView Header { get; }

            public HeaderViewHolder(View view) : base(view)
            {
                Header = view.FindViewById<TextView>(Resource.Id.lblHeader);
            }
        }

        /// <summary>
        /// Looks up every row view once when the holder is created. Button captions are set here,
        /// not on each bind.
        /// </summary>
        private class DetailsViewHolder : RecyclerView.ViewHolder
        {
            public TextView Job { get; }
            public TextView Task { get; }
            public TextView Duration { get; }
            public TextView StartAndEnd { get; }
            public TextView ExceptionsIcon { get; }
            public TextView BreaksIcon { get; }
            public TextView AttachmentsIcon { get; }
            public TextView NotesIcon { get; }
            public TextView EditsIcon { get; }
            public Button DetailsBtn { get; }
            public Button EditBtn { get; }

            public DetailsViewHolder(View view) : base(view)
            {
                Job = view.FindViewById<TextView>(Resource.Id.timesheetItemLblJob);
                Task = view.FindViewById<TextView>(Resource.Id.timesheetItemLblTask);
                Duration = view.FindViewById<TextView>(Resource.Id.timesheetItemLblDuration);
                StartAndEnd = view.FindViewById<TextView>(Resource.Id.timesheetItemLblTime);
                ExceptionsIcon = view.FindViewById<TextView>(Resource.Id.timesheetItemLblErrorIcon);
                EditsIcon = view.FindViewById<TextView>(Resource.Id.timesheetItemLblEditedIcon);
                BreaksIcon = view.FindViewById<TextView>(Resource.Id.timesheetItemLblBreaksIcon);
                AttachmentsIcon = view.FindViewById<TextView>(Resource.Id.timesheetItemLblAttachmentIcon);
                NotesIcon = view.FindViewById<TextView>(Resource.Id.timesheetItemLblNotesIcon);
                DetailsBtn = view.FindViewById<Button>(Resource.Id.timesheetItemBtnDetails);
                EditBtn = view.FindViewById<Button>(Resource.Id.timesheetItemBtnEdit);
                DetailsBtn.Text = LocalizedStrings.ViewDetails;
                EditBtn.Text = LocalizedStrings.Edit;
            }
        }
    
        /// <summary>
        /// The constants tie each model type to a layout in OnCreateViewHolder. ItemCount, binding
        /// and view-type lookup all work through this base.
        /// </summary>
        private abstract class ListItemModel
        {
            public const int ViewTypeHeader = 0;
            public const int ViewTypeClockEventDetails = 1;
            public const int ViewTypeTimeOffRequestDetails = 2;
            public const int ViewTypeTimeOffHolidayDetails = 3;

            public abstract int ViewType { get; }
        }

        /// <summary>
        /// The base for rows that can be sorted, grouped and summed. Headers are left out because
        /// they have no Start or Minutes.
        /// </summary>
        private abstract class ListItemModelStart : ListItemModel
        {
            public abstract DateTime Start { get; }
            public abstract int Minutes { get; }
        }
        
        private class ClockEventHeader : ListItemModel
        {
            public override int ViewType => ViewTypeHeader;
            public string Date { get; set; }
        }
        
        private class ClockEventDetails : ListItemModelStart
        {
            public override int ViewType => ViewTypeClockEventDetails;
            /// <summary>
            /// Sorting and grouping use the DateTime part of the model's Start.
            /// </summary>
            public override DateTime Start => Model.Start.DateTime;
            /// <summary>
            /// Counts toward the day total in the header. It matches the row's Duration text.
            /// </summary>
            public override int Minutes => Model.MinutesBillable;
            public ClockEventModel Model { get; set; }
            
            public int ClockEventId { get; set; }
            public string Job { get; set; }
            public string Task { get; set; }
            public string Duration { get; set; }
            public string StartAndEnd { get; set; }
            public string EmployeeName { get; set; }
            public string EmployeeColor { get; set; }
            public bool HasNotes { get; set; }
            public bool HasAttachments { get; set; }
            public bool HasExceptions { get; set; }
            public bool HasBreaks { get; set; }
            public bool HasEdits { get; set; }
            public CSApprovalStatus Approvals { get; set; }
        }

        private class TimeOffRequestDetails : ListItemModelStart
        {
            public override int ViewType => ViewTypeTimeOffRequestDetails;
            public override DateTime Start => DayModel.Start;
            public TimeOffRequestDayModel DayModel { get; set; }
            /// <summary>
            /// Recomputed on every read from End minus Start, with the raw minutes passed through
            /// Domain.ClockEvent.GetRoundedMinutes.
            /// </summary>
            public override int Minutes => Domain.ClockEvent.GetRoundedMinutes((new TimeSpan(DayModel.End.Ticks - DayModel.Start.Ticks)).TotalMinutes);
        }

        private class TimeOffRequestHoliday : ListItemModelStart
        {
            public override int ViewType => ViewTypeTimeOffHolidayDetails;
            public override DateTime Start => DayModel.Start;
            public TimeOffRequestDayModel DayModel { get; set; }
            /// <summary>
            /// Same calculation as TimeOffRequestDetails, so holiday days add to the day total in
            /// the same way.
            /// </summary>
            public override int Minutes => Domain.ClockEvent.GetRoundedMinutes((new TimeSpan(DayModel.End.Ticks - DayModel.Start.Ticks)).TotalMinutes);
        }
    }
}
