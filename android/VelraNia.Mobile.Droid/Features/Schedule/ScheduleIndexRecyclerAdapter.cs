/*
 * Shows a scrollable schedule list that mixes shift events, time-off days and holiday days under
 * one header per calendar date. SetScheduleItems builds the list on a background task as a
 * dictionary keyed by list position. Dates run in ascending order, and each date has a
 * ScheduleHeader followed by that day's entries in start order. When the build finishes, the
 * result replaces _items and the list is refreshed. GetItemViewType reads the stored view type,
 * OnCreateViewHolder inflates the matching row layout, and OnBindViewHolder casts the entry to its
 * concrete type and fills the row. Tapping a shift row checks the edit-timesheet permission and
 * then opens a details screen.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using VelraNia.Locale.DateTimeLocale;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Features.TimeOff.TimeOffRequest;
using VelraNia.Mobile.Droid.Navigation;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Extensions;
using VelraNia.Mobile.UI.Models;
using Newtonsoft.Json;

namespace VelraNia.Mobile.Droid.Features.Schedule
{
    public class ScheduleIndexRecyclerAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Times are formatted with the invariant culture, so "tt" always gives AM or PM whatever
        /// the device locale; for example 14:05 becomes "2:05 PM".
        /// </summary>
        const string TimeStringFormat = "h:mm tt";

        /// <summary>
        /// This id is passed with clicks on by-employee rows; by-job rows use each event's own
        /// EmployeeId instead.
        /// </summary>
        private readonly int _selectedEmployeeId;
        /// <summary>
        /// The three patterns go to CSDateTimeLocale.FormattedAs when each date header is built;
        /// this class does not pick among them.
        /// </summary>
        readonly IDateTimeFormat _headerFormat = CSDateTimeLocale.CreateFormat("MMM, d", "d MMM", "MMM d");
        /// <summary>
        /// Keys run from 0 to Count-1 with no gaps, as SetScheduleItems builds them. ItemCount,
        /// GetItemViewType and OnBindViewHolder all look entries up by position, so a gap would
        /// throw KeyNotFoundException. The map is replaced whole, never edited in place.
        /// </summary>
        Dictionary<int, ListItem> _items = new Dictionary<int, ListItem>();
        public override int ItemCount => _items.Count;

        public ScheduleEventUIModel PendingClockInSchedule { get; private set; }

        /// <summary>
        /// Filled by ServiceInjector.InjectProperties in the constructor; supplies the user's date
        /// format for headers and the permission check on click.
        /// </summary>
        [Inject]
        private IEmployeeService _employeeService { get; set; }

        public ScheduleIndexRecyclerAdapter(
            int selectedEmployeeId)
        {
            // Injection runs first so that _employeeService is set before any list build or click
            // uses it.
            ServiceInjector.InjectProperties(this);
            _selectedEmployeeId = selectedEmployeeId;
        }

        /// <summary>
        /// The holder's concrete type decides how the entry is cast. Each cast is valid only
        /// because OnCreateViewHolder built the holder for the same view type that GetItemViewType
        /// reported for this position. A mismatch would throw InvalidCastException.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            switch (holder)
            {
                case ScheduleByEmployeeViewHolder scheduleEmployeeViewHolder:

                    var scheduleByEmployeeListItem = (ScheduleItem)_items[position];
                    var scheduleEmployee = scheduleByEmployeeListItem.ScheduleEvent;
                    scheduleEmployeeViewHolder.Bind(scheduleEmployee);

                    // Holders are recycled across positions, so the listener is replaced on every
                    // bind; the lambda captures this row's event, so a tap opens the schedule now
                    // shown.
                    scheduleEmployeeViewHolder.ItemView.SetOnClickListener(new OnClickListener(v =>
                       OnItemViewClicked(scheduleEmployee, _selectedEmployeeId)));

                    break;
                case ScheduleByJobViewHolder scheduleJobViewHolder:

                    var scheduleJobListItem = (ScheduleItem)_items[position];
                    var scheduleJob = scheduleJobListItem.ScheduleEvent;
                    scheduleJobViewHolder.Bind(scheduleJob);

                    // A by-job list shows many employees, so the event's own employee id is used
                    // for the permission check and the details screen.
                    scheduleJobViewHolder.ItemView.SetOnClickListener(new OnClickListener(v =>
                        OnItemViewClicked(scheduleJob, scheduleJob.EmployeeId)));

                    break;
                case ScheduleTimeOffViewHolder scheduleTimeOffViewHolder:

                    var timeOffListItem = (TimeOffItem)_items[position];
                    scheduleTimeOffViewHolder.Bind(timeOffListItem);

                    // Parent was set on each day model in SetScheduleItems, so the click can reach
                    // its request id.
                    scheduleTimeOffViewHolder.ItemView.SetOnClickListener(new TimeOffRequestItemClickListener(timeOffListItem.DayModel.Parent.TimeOffRequestId));

                    break;
                // Holiday holders only ever show holiday rows and never receive a listener, so
                // these rows are not clickable.
                case ScheduleHolidayViewHolder scheduleHolidayViewHolder:

                    var holidayListItem = (HolidayItem)_items[position];
                    scheduleHolidayViewHolder.Bind(holidayListItem);

                    break;
                case HeaderViewHolder scheduleHeaderViewHolder:

                    var headerListItem = (ScheduleHeader)_items[position];
                    scheduleHeaderViewHolder.Header.Text = headerListItem.DateFormatted;
                    scheduleHeaderViewHolder.Header.SetTextColor(ContextCompat.GetColorStateList(scheduleHeaderViewHolder.ItemView.Context, Resource.Color.csvibrantblue));

                    break;

                // Any other holder type is left unbound.
                default:
                    return;
            }
        }

        /// <summary>
        /// RecyclerView passes this value back to OnCreateViewHolder, so it must be one of the
        /// ListItem constants.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            var listItem = _items[position];
            return listItem.ViewType;
        }

        private class HeaderViewHolder : RecyclerView.ViewHolder
        {
            public TextView Header { get; }

            public HeaderViewHolder(View view) : base(view)
            {
                Header = view.FindViewById<TextView>(Resource.Id.schedule_index_header_tv);
            }
        }

        class ScheduleByEmployeeViewHolder : RecyclerView.ViewHolder
        {
            public TextView JobName { get; }
            public TextView JobNumber { get; }
            public TextView Start { get; }
            public TextView End { get; }
            public FrameLayout ColorBar { get; }
            public ScheduleByEmployeeViewHolder(View view) : base(view)
            {
                JobName = view.FindViewById<TextView>(Resource.Id.schedule_index_row_att_project_name);
                Start = view.FindViewById<TextView>(Resource.Id.schedule_index_row_st);
                End = view.FindViewById<TextView>(Resource.Id.schedule_index_row_et);
                ColorBar = view.FindViewById<FrameLayout>(Resource.Id.schedule_index_row_att_frame_color_job);
                JobNumber = view.FindViewById<TextView>(Resource.Id.schedule_index_row_att_project_num);
            }

            /// <summary>
            /// A non-empty JobColor goes to Color.ParseColor, which throws on a string it cannot
            /// parse. An empty or blank value falls back to the grey border colour.
            /// </summary>
            public void Bind(ScheduleEventUIModel scheduleEmployee)
            {
                JobName.Text = scheduleEmployee.JobName;
                if (!(string.IsNullOrWhiteSpace(scheduleEmployee.JobColor)))
                {
                    ColorBar.SetBackgroundColor(Color.ParseColor(scheduleEmployee.JobColor));
                }
                else
                {
                    ColorBar.SetBackgroundResource(Resource.Color.csbordergrey);
                }

                // Both branches set Visibility because the holder may be reused from a row that
                // hid the job number; when it is hidden, the row collapses its space.
                if (!string.IsNullOrEmpty(scheduleEmployee.JobNumber))
                {
                    JobNumber.Visibility = ViewStates.Visible;
                    JobNumber.Text = scheduleEmployee.JobNumber;
                }
                else
                {
                    JobNumber.Visibility = ViewStates.Gone;
                }

                // All-day events show one when-string in Start and hide End. Timed events show
                // both start and end, so End is made visible again.
                if (scheduleEmployee.IsAllDay)
                {
                    End.Visibility = ViewStates.Gone;
                    Start.Text = scheduleEmployee.GetWhenString();
                }
                else
                {
                    End.Visibility = ViewStates.Visible;

                    // Start and End are formatted as clock time at the event's own offset, the
                    // same basis ScheduleItem.Start uses for grouping by date.
                    Start.Text = scheduleEmployee.Start.ToString(TimeStringFormat, CultureInfo.InvariantCulture);
                    End.Text = scheduleEmployee.End.ToString(TimeStringFormat, CultureInfo.InvariantCulture);
                }
            }
        }

        class ScheduleByJobViewHolder : RecyclerView.ViewHolder
        {
            public TextView EmployeeInitials { get; }
            public TextView EmployeeName { get; }
            public TextView Start { get; }
            public TextView End { get; }
            public ScheduleByJobViewHolder(View itemView) : base(itemView)
            {
                EmployeeInitials = itemView.FindViewById<TextView>(Resource.Id.schedule_index_by_job_row_emp_initials);
                EmployeeName = itemView.FindViewById<TextView>(Resource.Id.schedule_index_by_job_row_emp_name);
                Start = itemView.FindViewById<TextView>(Resource.Id.schedule_index_by_job_row_st);
                End = itemView.FindViewById<TextView>(Resource.Id.schedule_index_by_job_row_et);
            }
            public void Bind(ScheduleEventUIModel scheduleJob)
            {
                // A null name becomes empty, and surrounding spaces are trimmed before the initial
                // is taken.
                var employeeName = scheduleJob.EmployeeName?.Trim() ?? string.Empty;
                if (!string.IsNullOrEmpty(employeeName))
                {
                    // Using text elements keeps a combining mark or surrogate pair together as one
                    // initial; for example "  ana " trims to "ana" and gives "A".
                    var stringInfo = new StringInfo(employeeName);
                    EmployeeInitials.Text = stringInfo.SubstringByTextElements(0, 1).ToUpper();
                }
                else
                {
                    EmployeeInitials.Text = string.Empty;
                }
                EmployeeName.Text = employeeName;
                
                // Mutate gives this view its own drawable, so the tint does not spread to other
                // rows sharing the same background state. The cast requires the layout's
                // background to be a GradientDrawable.
                GradientDrawable initialsBackground = (GradientDrawable)EmployeeInitials.Background.Mutate();
                if (!string.IsNullOrWhiteSpace(scheduleJob.EmployeeColor))
                {
                    initialsBackground.SetTint((int)Color.ParseColor(scheduleJob.EmployeeColor));
                }
                else
                {
                    initialsBackground.SetTint(ContextCompat.GetColor(EmployeeInitials.Context, Resource.Color.csbordergrey));
                }

                if (scheduleJob.IsAllDay)
                {
                    End.Visibility = ViewStates.Gone;
                    Start.Text = scheduleJob.GetWhenString();
                }
                else
                {
                    End.Visibility = ViewStates.Visible;

                    Start.Text = scheduleJob.Start.ToString(TimeStringFormat, CultureInfo.InvariantCulture);
                    End.Text = scheduleJob.End.ToString(TimeStringFormat, CultureInfo.InvariantCulture);
                }
            }
        }

        class ScheduleTimeOffViewHolder : RecyclerView.ViewHolder
        {
            public TextView TimeOffName { get; }
            public TextView TimeOffStatus { get; }
            public TextView Start { get; }
            public TextView End { get; }
            public FrameLayout ColorBar { get; }
            public ScheduleTimeOffViewHolder(View view) : base(view)
            {
                TimeOffName = view.FindViewById<TextView>(Resource.Id.schedule_index_row_to_project_name);
                Start = view.FindViewById<TextView>(Resource.Id.schedule_index_row_st);
                End = view.FindViewById<TextView>(Resource.Id.schedule_index_row_et);
                ColorBar = view.FindViewById<FrameLayout>(Resource.Id.schedule_index_row_to_frame_color_job);
                TimeOffStatus = view.FindViewById<TextView>(Resource.Id.schedule_index_row_to_project_status);
            }
            /// <summary>
            /// The bar colour follows the request status. Approved and Part_Approved get vibrant
            /// blue, Requested gets shadow yellow, and any other status keeps primary blue.
            /// SetScheduleItems passes only Approved and Upcoming requests, so an Upcoming request
            /// shows primary blue.
            /// </summary>
            public void Bind(TimeOffItem tor)
            {
                TimeOffName.Text = tor.DayModel.Parent.Policy.PolicyName;
                TimeOffStatus.Text = tor.DayModel.Parent.Status.GetTimeOffStatusString();
                var backgroundRes = Resource.Color.csprimaryblue;
                switch (tor.DayModel.Parent.Status)
                {
                    case CSTimeOffRequestStatus.Approved:
                    case CSTimeOffRequestStatus.Part_Approved:
                        backgroundRes = Resource.Color.csvibrantblue;
                        break;
                    case CSTimeOffRequestStatus.Requested:
                        backgroundRes = Resource.Color.csshadowyellow;
                        break;
                }
                ColorBar.SetBackgroundResource(backgroundRes);

                Start.Text = tor.DayModel.Start.ToString(TimeStringFormat, CultureInfo.InvariantCulture);
                End.Text = tor.DayModel.End.ToString(TimeStringFormat, CultureInfo.InvariantCulture);
            }
        }

        class ScheduleHolidayViewHolder : RecyclerView.ViewHolder
        {
            public TextView HolidayStatus { get; }
            public ScheduleHolidayViewHolder(View view) : base(view)
            {
                HolidayStatus = view.FindViewById<TextView>(Resource.Id.schedule_index_row_hol_project_status);

                // The label is the same on every holiday row, so it is set once when the holder is
                // created rather than on each bind.
                var holPolicyNameTv = view.FindViewById<TextView>(Resource.Id.schedule_index_row_hol_project_name);
                holPolicyNameTv.Text = LocalizedStrings.Holiday;
            }
            public void Bind(HolidayItem holidayItem)
            {
                // The holiday's policy name fills the status line.
                HolidayStatus.Text = holidayItem.DayModel.Parent.Policy.PolicyName;
            }
        }

        #region Sections

        /// <summary>
        /// The view-type constants are shared by GetItemViewType and the OnCreateViewHolder switch,
        /// so adding a row kind means handling it in both switches.
        /// </summary>
        abstract class ListItem
        {
            public const int ViewTypeHeader = 0;
            public const int ViewTypeDetailsByEmployee = 1;
            public const int ViewTypeDetailsByJob = 2;
            public const int ViewTypeTimeOff = 3;
            public const int ViewTypeHoliday = 4;

            public abstract int ViewType { get; }
        }

        /// <summary>
        /// SetScheduleItems uses Start in two ways: its Date picks the header group, and its full
        /// value orders entries within a day.
        /// </summary>
        abstract class ListItemStart : ListItem
        {
            public abstract DateTime Start { get; }
        }

        /// <summary>
        /// OnBindViewHolder shows only DateFormatted; Date holds the group's calendar day.
        /// </summary>
        class ScheduleHeader : ListItem
        {
            public override int ViewType => ViewTypeHeader;
            public string DateFormatted { get; set; }
            public DateTimeOffset Date { get; set; }
        }

        class ScheduleItem : ListItemStart
        {
            /// <summary>
            /// Set once in the constructor to the by-employee or by-job type, as chosen by
            /// SetScheduleItems from the picker type.
            /// </summary>
            public override int ViewType { get; }

            public ScheduleEventUIModel ScheduleEvent { get; set; }
            /// <summary>
            /// DateTimeOffset.DateTime drops the offset, so grouping uses the calendar day at the
            /// event's own offset.
            /// </summary>
            public override DateTime Start => ScheduleEvent.Start.DateTime;

            public ScheduleItem(int viewType)
            {
                ViewType = viewType;
            }
        }

        class TimeOffItem : ListItemStart
        {
            public override int ViewType => ViewTypeTimeOff;
            public TimeOffRequestDayModel DayModel { get; set; }
            public override DateTime Start => DayModel.Start;
        }

        class HolidayItem : ListItemStart
        {
            public override int ViewType => ViewTypeHoliday;
            public TimeOffRequestDayModel DayModel { get; set; }
            public override DateTime Start => DayModel.Start;
        }
        #endregion

        /// <summary>
        /// The list is built inside Task.Run. When this method is awaited from the UI thread, the
        /// assignment to _items and the refresh resume there, which RecyclerView needs.
        /// </summary>
        public async Task SetScheduleItems(IEnumerable<ScheduleEventUIModel> schedules,
            IEnumerable<TimeOffRequestModel> timeOffRequests, SchedulerPickerType itemType)
        {
            _items = await Task.Run(() =>
            {
                IEnumerable<ListItemStart> dataItems;
                switch (itemType)
                {
                    case SchedulerPickerType.ByEmployee:
                        dataItems = schedules.EmptyIfNull().Select(a => new ScheduleItem(ListItem.ViewTypeDetailsByEmployee)
                        { ScheduleEvent = a });
                        break;
                    case SchedulerPickerType.ByJob:
                        dataItems = schedules.EmptyIfNull().Select(a => new ScheduleItem(ListItem.ViewTypeDetailsByJob)
                        { ScheduleEvent = a });
                        break;
                    // An unsupported picker type throws inside the task and surfaces through the
                    // returned task; _items and the display are left unchanged.
                    default: throw new ArgumentException($"Invalid itemtype {itemType}");
                }

                // Time-off rows keep only Approved or Upcoming requests whose policy is not a
                // holiday. Other statuses, such as Requested, are dropped here.
                var statusHashSet = new HashSet<CSTimeOffRequestStatus> { CSTimeOffRequestStatus.Approved, CSTimeOffRequestStatus.Upcoming };
                var holidayPolicyTypeHashSet =
                    new HashSet<CSTimeOffPolicyType> { CSTimeOffPolicyType.Holiday };

                // Selecting each day sets its Parent to the owning request, which the bind code
                // needs for the policy, status and request id. This edits the caller's day models,
                // and it runs lazily when GroupBy enumerates the query.
                var timeOffItems =
                    timeOffRequests
                        .EmptyIfNull()
                        .Where(a => statusHashSet.Contains(a.Status) && !holidayPolicyTypeHashSet.Contains(a.Policy.Type))
                        .SelectMany(_ => _.TimeOffDays.EmptyIfNull()
                        .Select(tord => { tord.Parent = _; return tord; }))
                        .Select(a => new TimeOffItem { DayModel = a });

                // Holiday requests are chosen by policy type alone, whatever their status.
                var holidayItems =
                    timeOffRequests
                        .EmptyIfNull()
                        .Where(a => holidayPolicyTypeHashSet.Contains(a.Policy.Type))
                        .SelectMany(_ => _.TimeOffDays.EmptyIfNull()
                        .Select(tord => { tord.Parent = _; return tord; }))
                        .Select(a => new HolidayItem { DayModel = a });

                // Example: a shift on Monday at 9:00, a time-off day on Monday at 13:00 and a
                // holiday on Tuesday give header Monday, shift, time off, header Tuesday, holiday,
                // at keys 0 to 4. OrderBy is stable, so entries with equal starts keep the concat
                // order: shifts, then time off, then holidays.
                var itemGroups = dataItems.Concat(timeOffItems).Concat(holidayItems).GroupBy(a => a.Start.Date)
                    .OrderBy(a => a.Key);

                var items = new Dictionary<int, ListItem>();
                var listItemIndex = 0;

                // With no user loaded, the date format falls back to the enum value 0.
                var dateFormat = (CSDateTimeFormat)(_employeeService.User?.DateTimeFormat ?? 0);
                foreach (var grouping in itemGroups)
                {
                    // The header text is the localized day-of-week name, a space, and the
                    // formatted date.
                    var dtl = new CSDateTimeLocale(grouping.Key, dateFormat, false, false);
                    var formattedDate = dtl.FormattedAs(_headerFormat);
                    var dayOfWeek = $"{grouping.Key.DayOfWeek.GetDayOfWeekString()} {formattedDate}";
                    // A single counter numbers headers and rows alike, which keeps the keys
                    // contiguous.
                    items.Add(listItemIndex++, new ScheduleHeader { DateFormatted = dayOfWeek, Date = grouping.Key });
                    foreach (var scheduleItem in grouping.OrderBy(a => a.Start))
                    {
                        items.Add(listItemIndex++, scheduleItem);
                    }
                }

                return items;
            });
            // A full data-set change makes every visible row rebind against the new map.
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Called from a click listener without being awaited; navigation waits until the
        /// permission check has finished. The schedule goes into the bundle as JSON, and the key
        /// strings must match those ScheduleDetailsFragment reads.
        /// </summary>
        private async void OnItemViewClicked(ScheduleEventUIModel schedule, int employeeId)
        {
            var canEditTimeSheet = await _employeeService.IsPermitted(Permission.EditTimeSheet, employeeId);
            var bundle = new Bundle();
            bundle.PutString("SCHEDULE_KEY", JsonConvert.SerializeObject(schedule));
            bundle.PutInt("EMPLOYEID_KEY", employeeId);
            bundle.PutBoolean("CAN_EDIT_EMPLOYEE_KEY", canEditTimeSheet);
            
            var fragment = new ScheduleDetailsFragment { Arguments = bundle };
            NavigationHelper.Push(fragment, "scheduler_details", LocalizedStrings.ScheduleDetails);
        }

        /// <summary>
        /// The refresh is skipped when the list is already empty, which avoids a needless rebind.
        /// </summary>
        public void Clear()
        {
            if (!_items.IsNullOrEmpty())
            {
                _items = new Dictionary<int, ListItem>();
                NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Rows are inflated with attachToRoot false because RecyclerView attaches them itself. A
        /// view type with no matching case throws, since OnBindViewHolder could not bind it.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            switch (viewType)
            {
                case ListItem.ViewTypeHeader:
                    var scheduleIndexheader = LayoutInflater.From(parent.Context)
                        .Inflate(Resource.Layout.layout_schedule_index_header, parent, false);
                    return new HeaderViewHolder(scheduleIndexheader);
                case ListItem.ViewTypeDetailsByEmployee:
                    var scheduleByEmployeeIndexheader = LayoutInflater.From(parent.Context)
                        .Inflate(Resource.Layout.layout_schedule_index_by_employee_row, parent, false);
                    return new ScheduleByEmployeeViewHolder(scheduleByEmployeeIndexheader);
                case ListItem.ViewTypeDetailsByJob:
                    var scheduleByJobIndexheader = LayoutInflater.From(parent.Context)
                        .Inflate(Resource.Layout.layout_schedule_index_by_job_row, parent, false);
                    return new ScheduleByJobViewHolder(scheduleByJobIndexheader);

                case ListItem.ViewTypeTimeOff:
                    var scheduleTimeOffIndexheader = LayoutInflater.From(parent.Context)
                        .Inflate(Resource.Layout.layout_schedule_to_index_row, parent, false);
                    return new ScheduleTimeOffViewHolder(scheduleTimeOffIndexheader);

                case ListItem.ViewTypeHoliday:
                    var hol = LayoutInflater.From(parent.Context)
                        .Inflate(Resource.Layout.layout_schedule_hol_index_row, parent, false);
                    return new ScheduleHolidayViewHolder(hol);

                default:
                    throw new ArgumentOutOfRangeException(
                        $"Unknown view type {viewType} when creating view hold for schedule index.");
            }
        }
    }
}
