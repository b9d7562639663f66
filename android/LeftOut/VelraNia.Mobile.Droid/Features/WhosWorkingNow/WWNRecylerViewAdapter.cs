/*
 * Binds a list of employee models to RecyclerView rows and tracks one highlighted row.
 * SetEmployees sorts the models by Start, newest first, and turns them into a position-keyed
 * dictionary off the UI thread, then triggers a full rebind. OnBindViewHolder reads each row's
 * model by position and fills the name, job, colour, attachment and note badges, a running
 * Chronometer and a state glyph. Row taps go through ToggleSelected and raise ViewOnMapRequested,
 * while the details button raises ViewDetailsRequested. Selection changes redraw the affected rows
 * through NotifyItemChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.CardView.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.TimeTracking.States;

namespace VelraNia.Mobile.Droid.Features.WhosWorkingNow
{
    class WWNRecylerViewAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Keyed by adapter position: OnBindViewHolder indexes it with the bound position, so the
        /// keys must cover 0 to Count-1 for ItemCount to line up with the rows.
        /// </summary>
        private Dictionary<int, WWNEmployeeModel> _employees = new Dictionary<int, WWNEmployeeModel>();

        /// <summary>
        /// Position of the highlighted row, or null when none; each bind compares its own position
        /// against it.
        /// </summary>
        private int? _selected;

        private readonly IReportingService _reportingService;

        public event EventHandler<WWNEmployeeModel> ViewOnMapRequested;
        public event EventHandler<WWNEmployeeModel> ViewDetailsRequested;

        public override int ItemCount => this._employees.Count;

        /// <summary>
        /// Exposes the live dictionary, not a copy. SetEmployees replaces it wholesale, so a
        /// reference taken earlier will not see a later list.
        /// </summary>
        public Dictionary<int, WWNEmployeeModel> Employees => this._employees;
        
        public WWNRecylerViewAdapter(IReportingService reportingService)
        {
            this._selected = null;
            this._reportingService = reportingService;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            ViewHolder vh = null;
            WWNEmployeeModel wwnEmployeeModel = null;
            // Any failure while binding is reported to the reporting service and swallowed,
            // leaving the row with whatever was set before the exception. For example, a Color
            // string that Color.ParseColor cannot parse makes it throw and ends up here.
            try
            {

                vh = (ViewHolder)holder;
                wwnEmployeeModel = this._employees[position];

                vh.Name.Text = wwnEmployeeModel.EmployeeName;


                // Selected is set here because the highlighting step at the end reads it back.
                vh.ItemView.Selected = this._selected == position;


                // Set Job 
                vh.JobAndTask.Text = wwnEmployeeModel.CurrentState.IsOnBreak()
                    ? LocalizedStrings.OnBreak
                    : wwnEmployeeModel.JobAndTask;

                if (!string.IsNullOrEmpty(wwnEmployeeModel.Color))
                {
                    vh.FrameColor.SetBackgroundColor(Color.ParseColor(wwnEmployeeModel.Color));
                }
                else
                {
                    vh.FrameColor.SetBackgroundColor(Color.Transparent);
                }

                // Set duration timer
                var begin = Android.OS.SystemClock.ElapsedRealtime();

                // On break the timer shows the break's length instead of the clocked-in duration,
                // matching the OnBreak label set above.
                var timeSpan = wwnEmployeeModel.CurrentState.IsOnBreak()
                    ? wwnEmployeeModel.BreakDuration
                    : wwnEmployeeModel.DurationFromNow;

                vh.Duration.Base = begin - (long)timeSpan.TotalMilliseconds;
                vh.Duration.Start();

                // IsNullOrEmpty treats a null list and an empty one alike, so the badge shows only
                // when there is at least one attachment.
                if (!wwnEmployeeModel.CurrentState.ClockEvent.Attachments.IsNullOrEmpty())
                {
                    vh.AttachmentCountView.Visibility = ViewStates.Visible;

                    vh.AttachmentCount.Text = wwnEmployeeModel.CurrentState.ClockEvent.Attachments.Count.ToString();
                }
                else
                {
                    vh.AttachmentCountView.Visibility = ViewStates.Gone;
                }

                // Comment indicator
                vh.NotesCountView.Visibility = string.IsNullOrEmpty(wwnEmployeeModel.CurrentState.ClockEvent.Notes) ? ViewStates.Gone : ViewStates.Visible;

                // Clock state glyph
                switch (wwnEmployeeModel.CurrentState)
                {
                     case ClockedInState clockedInState:
                        vh.ClockStateImage.Text = vh.ClockStateImage.Context.Resources.GetString(Resource.String.fa_sign_in);
                        vh.ClockStateImage.SetTextColor(vh.ClockStateImage.Context.GetResourceColor(Resource.Color.green));
                        break;

                    case OnBreakState onBreakState:
                        vh.ClockStateImage.Text = vh.ClockStateImage.Context.Resources.GetString(Resource.String.fa_mug_hot);
                        vh.ClockStateImage.SetTextColor(vh.ClockStateImage.Context.GetResourceColor(Resource.Color.amber));
                        break;

                    default:
                        break;
                }

                // Item click (row click)
                vh.ItemView.SetOnClickListener(new OnClickListener(
                    v =>
                    {
                        // The selection is toggled before the map request, so the event still
                        // fires when the tap clears the selection.
                        this.ToggleSelected(wwnEmployeeModel);

                        this.ViewOnMapRequested?.Invoke(this, wwnEmployeeModel);
                    }));

                // Details button click
                vh.DetailsButton.SetOnClickListener(new OnClickListener(
                    v => this.ViewDetailsRequested?.Invoke(this, wwnEmployeeModel)));

                // Selected highlighting
                if (vh.ItemView.Selected)
                {
                    vh.SelectedFrame.SetBackgroundResource(Resource.Drawable.wwn_selected_frame);
                }
                else
                {
                    vh.SelectedFrame.SetBackgroundColor(Color.Transparent);
                }
            }
            catch (Exception ex)
            {
                this._reportingService.HandledException(ex);
            }
                
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {

            // attachToRoot is false because RecyclerView adds the row view to itself.
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.whoisworkingnow_fragment_list_row, parent, false);
            
            return new ViewHolder(view);
        }

        /// <summary>
        /// Sorting and indexing run on a thread-pool thread; when awaited from the UI thread, the
        /// dictionary swap and NotifyDataSetChanged run back on it. _selected is left as it was and
        /// keeps referring to a position, not to an employee.
        /// </summary>
        public async Task SetEmployees(IEnumerable<WWNEmployeeModel> emps)
        {
            this._employees = await Task.Run(() =>
             {
                 emps = emps.OrderByDescending(e => e.Start);
                 return emps.IndexedByRow();
             });
            this.NotifyDataSetChanged();
        }

        /// <summary>
        /// Moves the highlight to the row whose model has the same EmployeeId, or clears it for
        /// null. The old row is notified first so it rebinds without the highlight, then the new
        /// row so it rebinds with it.
        /// </summary>
        public void SetSelected(WWNEmployeeModel wwwnEmployeeModel)
        {
            if (this._selected != null)
            {
                this.NotifyItemChanged(this._selected.Value);
            }

            if (wwwnEmployeeModel == null)
            {
                this._selected = null;
                return;
            }

            var pair = this._employees.FirstOrDefault(a => a.Value.EmployeeId == wwwnEmployeeModel.EmployeeId);

            this._selected = pair.Key;

            this.NotifyItemChanged(pair.Key);
        }

        /// <summary>
        /// Works like SetSelected, except that passing the employee who is already highlighted
        /// clears the highlight.
        /// </summary>
        public void ToggleSelected(WWNEmployeeModel wwwnEmployeeModel)
        {
            if (this._selected != null)
            {
                this.NotifyItemChanged(this._selected.Value);
            }

            if (wwwnEmployeeModel == null)
            {
                this._selected = null;
                return;
            }

            var pair = this._employees.FirstOrDefault(a => a.Value.EmployeeId == wwwnEmployeeModel.EmployeeId);


            // Clearing here needs no further notify: this same row was already notified at the
            // top, and its rebind will read the now-null _selected.
            if (this._selected == pair.Key)
            {
                this._selected = null;
                return;
            }

            this._selected = pair.Key;

            this.NotifyItemChanged(pair.Key);
        }

        /// <summary>
        /// Looks up the row's child views once per inflated row so that rebinding reuses them. The
        /// Details button text is set once here because it does not vary per employee.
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
                this.Name = v.FindViewById<TextView>(Resource.Id.wwnRow_Name);
                this.JobAndTask = v.FindViewById<TextView>(Resource.Id.wwnRow_JobTask);
                this.Duration = v.FindViewById<Chronometer>(Resource.Id.wwnRow_duration);
                this.FrameColor = v.FindViewById<FrameLayout>(Resource.Id.wwwnRow_frameColor);

                this.DetailsButton = v.FindViewById<Button>(Resource.Id.wwwnRow_details);

                this.NotesCountView = v.FindViewById<CardView>(Resource.Id.wwnRow_noteCountView);

                this.AttachmentCountView = v.FindViewById<CardView>(Resource.Id.wwnRow_AttachmentCountView);
                this.AttachmentCount = v.FindViewById<TextView>(Resource.Id.wwnRow_AttachmentCount); 

                this.ClockStateImage = v.FindViewById<TextView>(Resource.Id.wwnRow_ClockState);
                this.SelectedFrame = v.FindViewById<CardView>(Resource.Id.wwnRow_Details);

                this.DetailsButton.Text = LocalizedStrings.ViewDetails;
            }
        }
    }
}
