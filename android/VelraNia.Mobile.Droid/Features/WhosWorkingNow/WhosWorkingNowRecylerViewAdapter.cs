/*
 * Binds a list of currently working employees to RecyclerView rows, and keeps track of at most one
 * highlighted row. Each row shows the employee's name, their job and task or a break label, a
 * colour stripe, a running timer, note and attachment badges, and a clock-state label.
 * SetEmployees sorts the input off the UI thread, replaces the position-keyed dictionary and then
 * redraws every row. Tapping a row calls ToggleSelected and then raises ViewOnMapRequested, while
 * the details button raises ViewDetailsRequested. SetSelected and ToggleSelected store a row index
 * in _selected and notify both the old and the new row, so OnBindViewHolder redraws their
 * highlight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.CardView.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.TimeTracking.States;
using VelraNia.Mobile.UI;

namespace VelraNia.Mobile.Droid.Features.WhosWorkingNow
{
    internal class WhosWorkingNowRecylerViewAdapter : RecyclerView.Adapter
    {
        private readonly IReportingService _reportingService;
        /// <summary>
        /// Keyed by adapter position, since OnBindViewHolder indexes it with position. A missing
        /// key throws inside the try and is reported instead of crashing.
        /// </summary>
        private Dictionary<int, WhosWorkingNowEmployeeModel> _employees = new Dictionary<int, WhosWorkingNowEmployeeModel>();
        /// <summary>
        /// Row index of the highlighted employee, or null when no row is highlighted.
        /// </summary>
        private int? _selected = null;

        public event EventHandler<WhosWorkingNowEmployeeModel> ViewOnMapRequested;
        public event EventHandler<WhosWorkingNowEmployeeModel> ViewDetailsRequested;

        public override int ItemCount => _employees.Count;

        /// <summary>
        /// Returns the live dictionary. SetEmployees swaps in a new instance, so a reference kept
        /// by a caller goes stale after the next call.
        /// </summary>
        public Dictionary<int, WhosWorkingNowEmployeeModel> Employees => _employees;

        public WhosWorkingNowRecylerViewAdapter(IReportingService reportingService)
        {
            _reportingService = reportingService;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            ViewHolder vh = null;
            WhosWorkingNowEmployeeModel wwnEmployeeModel = null;

            // Any binding failure is passed to _reportingService rather than thrown, which can
            // leave the recycled row partly rebound.
            try
            {
                vh = (ViewHolder)holder;
                wwnEmployeeModel = _employees[position];

                vh.Name.Text = wwnEmployeeModel.EmployeeName;
                // For example, with _selected at 3, only the row at position 3 is marked selected.
                vh.ItemView.Selected = _selected == position;

                if (wwnEmployeeModel.CurrentState.IsOnBreak())
                {
                    vh.JobAndTask.Text = LocalizedStrings.OnBreak;
                }
                else
                {
                    vh.JobAndTask.Text = wwnEmployeeModel.JobAndTask;
                }

                if (!string.IsNullOrEmpty(wwnEmployeeModel.Color))
                {
                    vh.FrameColor.SetBackgroundColor(Color.ParseColor(wwnEmployeeModel.Color));
                }
                else
                {
                    vh.FrameColor.SetBackgroundResource(Resource.Color.transparent);
                }

                // Chronometer counts up from Base on the elapsed-realtime clock. Setting Base to
                // now minus the duration makes it show that duration and keep ticking. For
                // example, 1h30m subtracts 5,400,000 ms, so the timer starts at 1:30:00.
                var begin = SystemClock.ElapsedRealtime();
                var timeSpan = wwnEmployeeModel.CurrentState.IsOnBreak() ? wwnEmployeeModel.BreakDuration : wwnEmployeeModel.DurationFromNow;
                vh.Duration.Base = begin - (long)timeSpan.TotalMilliseconds;
                vh.Duration.Start();

                if (!wwnEmployeeModel.CurrentState.ClockEvent.Attachments.IsNullOrEmpty())
                {
                    vh.AttachmentCountView.Visibility = ViewStates.Visible;
                    vh.AttachmentCount.Text = wwnEmployeeModel.CurrentState.ClockEvent.Attachments.Count.ToString();
                }
                else
                {
                    vh.AttachmentCountView.Visibility = ViewStates.Gone;
                }

                // The notes badge is only shown or hidden; unlike the attachments badge, it gets
                // no count text.
                vh.NotesCountView.Visibility = string.IsNullOrEmpty(wwnEmployeeModel.CurrentState.ClockEvent.Notes) ? ViewStates.Gone : ViewStates.Visible;

                // Any state other than these two keeps whatever text and colour the recycled
                // holder last had.
                switch (wwnEmployeeModel.CurrentState)
                {
                    case ClockedInState clockedInState:
                        vh.ClockStateImage.Text = vh.ClockStateImage.Context.Resources.GetString(Resource.String.clocked_in);
                        vh.ClockStateImage.SetTextColor(Common.Utils.GetResourceColor(vh.ClockStateImage.Context, Resource.Color.forestGreen));
                        break;
                    case OnBreakState onBreakState:
                        vh.ClockStateImage.Text = vh.ClockStateImage.Context.Resources.GetString(Resource.String.on_break);
                        vh.ClockStateImage.SetTextColor(Common.Utils.GetResourceColor(vh.ClockStateImage.Context, Resource.Color.torchRed));
                        break;
                }

                // A new listener replaces the earlier one on each bind. The closure captures this
                // binding's model, so a recycled view acts on its current employee. Selection
                // changes before the map event is raised.
                vh.ItemView.SetOnClickListener(new OnClickListener(v =>
                {
                    ToggleSelected(wwnEmployeeModel);
                    ViewOnMapRequested?.Invoke(this, wwnEmployeeModel);
                }));

                vh.DetailsButton.SetOnClickListener(new OnClickListener(v =>
                {
                    ViewDetailsRequested?.Invoke(this, wwnEmployeeModel);
                }));

                // The highlight follows the Selected flag set from _selected above.
                if (vh.ItemView.Selected)
                {
                    vh.SelectedFrame.SetBackgroundResource(Resource.Color.forestGreen);
                }
                else
                {
                    vh.SelectedFrame.SetBackgroundResource(Resource.Color.transparent);
                }
            }
            catch (Exception e)
            {
                _reportingService.HandledException(e);
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // attachToRoot is false because RecyclerView adds the view to the parent itself.
            View v = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.listitem_whos_working_now, parent, false);
            return new ViewHolder(v);
        }

        public async System.Threading.Tasks.Task SetEmployees(IEnumerable<WhosWorkingNowEmployeeModel> emps)
        {
            // Sorting and indexing run on the thread pool. The assignment and NotifyDataSetChanged
            // run after the await, on the caller's captured context.
            _employees = await System.Threading.Tasks.Task.Run(() =>
            {
                // Newest Start comes first, so row 0 holds the most recent start.
                emps = emps.OrderByDescending(e => e.Start);
                return emps.IndexedByRow();
            });
            NotifyDataSetChanged();
        }

        public void SetSelected(WhosWorkingNowEmployeeModel wwwnEmployeeModel)
        {
            // Redraws the previously highlighted row so its highlight clears.
            if (_selected != null)
            {
                NotifyItemChanged(_selected.Value);
            }

            if (wwwnEmployeeModel == null)
            {
                _selected = null;
                return;
            }
            
            // Finds the row by EmployeeId. When no row matches, the default pair has Key 0, so row
            // 0 becomes selected.
            var k = _employees.FirstOrDefault(a => a.Value.EmployeeId == wwwnEmployeeModel.EmployeeId);
            _selected = k.Key;

            NotifyItemChanged(k.Key);
        }

        public void ToggleSelected(WhosWorkingNowEmployeeModel wwwnEmployeeModel)
        {
            if (_selected != null)
            {
                NotifyItemChanged(_selected.Value);
            }

            if (wwwnEmployeeModel == null)
            {
                _selected = null;
                return;
            }
            
            var k = _employees.FirstOrDefault(a => a.Value.EmployeeId == wwwnEmployeeModel.EmployeeId);
            // Choosing the already-selected employee clears the selection; its row was already
            // notified above. For example, with _selected at 2, tapping row 2 gives null, while
            // tapping row 5 sets 5 and redraws rows 2 and 5.
            if (_selected == k.Key)
            {
                _selected = null;
            }
            else
            {
                _selected = k.Key;
                NotifyItemChanged(k.Key);
            }
        }
        
        /// <summary>
        /// Looks up the child views once per inflated row so binding doesn't search the layout
        /// again.
        /// </summary>
        private class ViewHolder : RecyclerView.ViewHolder
        {
            public TextView Name { get; }
            public TextView JobAndTask { get; }
            public Chronometer Duration { get; }
            public FrameLayout FrameColor { get; }
            public Button DetailsButton { get; }
            public CardView NotesCountView { get; }
            public CardView AttachmentCountView { get; }
            public TextView AttachmentCount { get; }
            public TextView ClockStateImage { get; }
            public CardView SelectedFrame { get; }

            public ViewHolder(View v) : base(v)
            {
                Name = v.FindViewById<TextView>(Resource.Id.employeeName);
                JobAndTask = v.FindViewById<TextView>(Resource.Id.jobTask);
                Duration = v.FindViewById<Chronometer>(Resource.Id.clockDuration);
                FrameColor = v.FindViewById<FrameLayout>(Resource.Id.frameColor);
                DetailsButton = v.FindViewById<Button>(Resource.Id.viewDetailsButton);
                NotesCountView = v.FindViewById<CardView>(Resource.Id.notesCountView);
                AttachmentCountView = v.FindViewById<CardView>(Resource.Id.attachmentCountView);
                AttachmentCount = v.FindViewById<TextView>(Resource.Id.attachmentCount);
                ClockStateImage = v.FindViewById<TextView>(Resource.Id.clockStateImage);
                SelectedFrame = v.FindViewById<CardView>(Resource.Id.frameSelected);

                // Set once at creation because the label is the same for every employee.
                DetailsButton.Text = LocalizedStrings.ViewDetails;
            }
        }
    }
}
