/*
 * Row holder for one crew member that subscribes to five streams from the member's row object:
 * name, job, start time, selection and clock state. It writes each value into the row's views.
 * Every bind method disposes the subscription it replaces, so when RecyclerView reuses the holder
 * for another member, updates from the earlier member stop. Dispose tears all five down. Updates
 * go through RunInUI, which applies them on the main thread whichever thread the stream emits on.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.TimeTracking.States;

namespace VelraNia.Mobile.Droid.Features.CrewClock
{
    internal class CrewMemberViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
    {
        public CheckBox CheckBox { get; }
        private readonly TextView _employeeTextView;
        private readonly TextView _jobTaskTextView;
        private readonly TextView _timeTextView;
        private readonly Handler _mainUiHandler;
        private IDisposable _crewNameSub;
        private IDisposable _jobNameSub;
        private IDisposable _isSelectedSub;
        private IDisposable _timeSub;
        private IDisposable _empStateSub;

        public CrewMemberViewHolder(View view) : base(view)
        {
            _employeeTextView = view.FindViewById<TextView>(Resource.Id.employee_textview);
            _jobTaskTextView = view.FindViewById<TextView>(Resource.Id.jobTask_textview);
            CheckBox = view.FindViewById<CheckBox>(Resource.Id.employee_checkbox);
            _timeTextView = view.FindViewById<TextView>(Resource.Id.time_textview);
            _mainUiHandler = new Handler(Looper.MainLooper);
        }

        public void OnEmployeeStateChange(IObservable<EmployeeState> empStateObs)
        {
            _empStateSub?.Dispose();
            _empStateSub = empStateObs?.Subscribe((state) => RunInUI(() =>
            {
                // These defaults cover any state other than clocked in or on break: the
                // not-clocked-in background, and the card background colour for the time text.
                int color = ContextCompat.GetColor(ItemView.Context, Resource.Color.card_bg);
                int res = Resource.Color.item_not_clocked_in;
                switch (state)
                {
                    // A ClockedInState sets the row to item_clocked_in and the time text to
                    // clocked_in_secondary; an OnBreakState swaps both for the on-break pair.
                    case ClockedInState _:
                        {
                            res = Resource.Color.item_clocked_in;
                            color = ContextCompat.GetColor(ItemView.Context, Resource.Color.clocked_in_secondary);
                            break;
                        }
                    case OnBreakState _:
                        {
                            res = Resource.Color.item_on_break;
                            color = ContextCompat.GetColor(ItemView.Context, Resource.Color.on_break_secondary);
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }

                // res is a resource ID given to SetBackgroundResource, while color was already
                // resolved to an ARGB value for the text.
                _timeTextView.SetTextColor(new Android.Graphics.Color(color));
                ItemView.SetBackgroundResource(res);
            }, _mainUiHandler));
        }

        public void OnCrewNameChange(IObservable<string> crewNameObs)
        {
            _crewNameSub?.Dispose();
            _crewNameSub = crewNameObs?.Subscribe((name) => RunInUI(() =>
            {
                _employeeTextView.Text = name;
            }, _mainUiHandler));
        }

        /// <summary>
        /// Releases all five subscriptions so no stream keeps writing into the views of a disposed
        /// holder.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _crewNameSub?.Dispose();
            _crewNameSub = null;
            _jobNameSub?.Dispose();
            _jobNameSub = null;
            _isSelectedSub?.Dispose();
            _isSelectedSub = null;
            _timeSub?.Dispose();
            _timeSub = null;
            _empStateSub?.Dispose();
            _empStateSub = null;
            base.Dispose(disposing);
        }

        public void OnClockTimeChange(IObservable<string> startTimeDisplayObs)
        {
            _timeSub?.Dispose();
            _timeSub = startTimeDisplayObs?.Subscribe((elapsed) => RunInUI(() =>
            {
                // A null or empty time hides the field, so the row collapses instead of leaving a
                // blank gap; any text shows it again.
                _timeTextView.Visibility = string.IsNullOrEmpty(elapsed) ? ViewStates.Gone : ViewStates.Visible;
                _timeTextView.Text = elapsed;
            }, _mainUiHandler));
        }

        public void OnJobNameChange(IObservable<string> jobNameObs)
        {
            _jobNameSub?.Dispose();
            _jobNameSub = jobNameObs?.Subscribe((jobName) => RunInUI(() =>
            {
                // Same rule as the time: a null or empty job name hides the line until a non-empty
                // name arrives.
                _jobTaskTextView.Visibility = string.IsNullOrEmpty(jobName) ? ViewStates.Gone : ViewStates.Visible;
                _jobTaskTextView.Text = jobName;
            }, _mainUiHandler));
        }

        public void OnEmployeeSelectionChange(IObservable<bool> selectedObs)
        {
            _isSelectedSub?.Dispose();
            // The checkbox state follows this stream; the adapter's click listener only reports
            // taps and does not set it.
            _isSelectedSub = selectedObs.Subscribe((selected) => RunInUI(() =>
            {
                CheckBox.Checked = selected;
            }, _mainUiHandler));
        }

        private void RunInUI(Action action, Handler handler)
        {
            // On the main thread, posting is skipped so the update lands immediately, even during
            // the bind if the stream emits its current value on subscribe.
            if (Looper.MainLooper.Equals(Looper.MyLooper()))
            {
                action();
            }
            else
            {
                handler.Post(() => action());
            }
        }
    }
}
