/*
 * Renders the screen for editing a reminder that is triggered by an action, and feeds what the
 * user picks back through IActionBasedTriggerView. Taps on the action and duration fields are
 * pushed into the ActionTapped and DurationTapped streams. Subscribers to those streams call
 * SelectAction or SelectDuration, which open pickers and pass the chosen value, or a caught
 * exception, to a callback. Subscribers then write the resulting labels back through
 * SetActionType, SetDuration and SetHelpText. The duration bottom sheet is built once in
 * OnViewReady and reused by every SelectDuration call.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Views;
using Google.Android.Material.BottomSheet;
using System;
using System.Reactive.Subjects;
using System.Timers;

namespace VelraNia.Mobile.Droid.Features.Reminders
{
    public class ReminderEditActionBasedFragment : DrivenFragment, IActionBasedTriggerView
    {
        [Inject]
        private IReportingService _reportingService { get; set; }

        /// <summary>
        /// Labels for the minutes picker. Picker value 1 shows "0" and value 12 shows "55", so a
        /// value v stands for (v - 1) * 5 minutes.
        /// </summary>
        private readonly string[] _minutePickerOptions = { "0", "5", "10", "15", "20", "25", "30", "35", "40", "45", "50", "55" };
        /// <summary>
        /// The tap streams carry no useful value; subscribers only react to the tap itself.
        /// </summary>
        private readonly Subject<object> _actionTapped = new Subject<object>();
        private readonly Subject<object> _durationTapped = new Subject<object>();
        private TextView _selectActionTextView;
        private TextView _selectDurationTextView;
        private TextView _helpText;
        private NumberPicker _hoursPicker;
        private NumberPicker _minutesPicker;
        private Button _durationDone;
        private BottomSheetDialog _selectBehaviorDurationDialog;
        public IObservable<object> ActionTapped => _actionTapped;

        public IObservable<object> DurationTapped => _durationTapped;

        string ITaggedView.Tag => base.Tag;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fraghment_reminder_edit_action_based, container, false);
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            base.OnViewReady(view, savedInstanceState);

            // Injection has to run before SetUpBehaviorDurationDialog, because that method's catch
            // block reports through _reportingService.
            this.InjectProperties();

            _selectActionTextView = view.FindViewById<TextView>(Resource.Id.reminders_edit_action_value);
            _selectDurationTextView = view.FindViewById<TextView>(Resource.Id.reminders_edit_duration_value);
            _helpText = view.FindViewById<TextView>(Resource.Id.reminders_edit_nested_help_text);


            _selectActionTextView.SetOnClickObserver(_actionTapped);
            _selectDurationTextView.SetOnClickObserver(_durationTapped);
            // Builds the duration sheet once per view. SelectDuration relies on the pickers and
            // Done button assigned there; if setup throws, those fields may stay null.
            SetUpBehaviorDurationDialog();

            var actionTitleTextView = view.FindViewById<TextView>(Resource.Id.reminders_edit_action_title);
            actionTitleTextView.Text = LocalizedStrings.Action;

            var remindAfterTitleTextView = view.FindViewById<TextView>(Resource.Id.reminders_edit_duration_title);
            remindAfterTitleTextView.Text = LocalizedStrings.RemindMeAfter;

            _selectActionTextView.Text = LocalizedStrings.SelectAction;

            var durationTitleTextView = view.FindViewById<TextView>(Resource.Id.reminders_edit_nested_time_title);
            durationTitleTextView.Text = LocalizedStrings.AmountOfTime;

            _selectDurationTextView.Text = LocalizedStrings.SelectDuration;
        }

        /// <summary>
        /// Opens a single-choice list of three actions with currentAction preselected, and passes
        /// the picked index to onSelected with a null exception. If building or showing the dialog
        /// throws, onSelected receives the unchanged currentAction plus the exception, and the call
        /// does not throw.
        /// </summary>
        public void SelectAction(int currentAction, Action<int, Exception> onSelected)
        {
            try
            {
                Dialogs.SingleSelect(Context, LocalizedStrings.SelectAction, currentAction, (i, s) =>
                {
                    onSelected.Invoke(i, null);
                }, LocalizedStrings.ClockingIn, LocalizedStrings.ClockingOut, LocalizedStrings.StartingBreak).Show();
            }
            catch (Exception ex)
            {
                onSelected.Invoke(currentAction, ex);
            }
        }

        /// <summary>
        /// Opens the duration sheet preset to currentDuration and arms the Done button, whose
        /// result goes to onSelected with a null exception. An exception thrown while opening is
        /// passed along with the unchanged currentDuration.
        /// </summary>
        public void SelectDuration(TimeSpan currentDuration, Action<TimeSpan, Exception> onSelected)
        {
            try
            {
                ShowDurationDialog(currentDuration);

                _durationDone.SetOnClickAction(v =>
                {
                    int hours = _hoursPicker.Value;
                    // Converts the picker position back to minutes: position 4 shows "15" and
                    // gives (4 - 1) * 5 = 15.
                    int minutes = (_minutesPicker.Value - 1) * 5;
                    var duration = new TimeSpan(hours, minutes, 0);

                    _selectBehaviorDurationDialog.Dismiss();

                    // Clearing the listener after the first Done tap stops this callback from
                    // firing again; each SelectDuration call attaches a fresh one.
                    _durationDone.SetOnClickListener(null);
                    onSelected.Invoke(duration, null);
                });
            }
            catch (Exception ex)
            {
                onSelected.Invoke(currentDuration, ex);
            }
        }

        public void SetActionType(string actionType)
        {
            _selectActionTextView.Text = actionType;
        }

        public void SetDuration(string duration)
        {
            _selectDurationTextView.Text = duration;
        }

        public void SetHelpText(string message)
        {
            _helpText.Text = message;
        }

        public override void OnError(string message)
        {
            Toast.MakeText(Context, message, ToastLength.Short).Show();
        }

        /// <summary>
        /// Acts only when the sheet exists and is not already open, so a call made while it is
        /// showing leaves the pickers unchanged. Hours uses the TimeSpan.Hours component (0–23),
        /// which matches the picker range.
        /// </summary>
        private void ShowDurationDialog(TimeSpan currentTimeSpan)
        {
            if (_selectBehaviorDurationDialog != null && !_selectBehaviorDurationDialog.IsShowing)
            {
                _selectBehaviorDurationDialog.Show();
                _hoursPicker.Value = currentTimeSpan.Hours;
                // Rounds minutes down to a 5-minute step: 17 minutes gives 17 / 5 + 1 = 4, which
                // displays "15".
                _minutesPicker.Value = (currentTimeSpan.Minutes / 5) + 1;
            }
        }

        private void SetUpBehaviorDurationDialog()
        {
            try
            {
                var layout = LayoutInflater.Inflate(Resource.Layout.layout_bottom_sheet_select_behavior_duration, null);
                _selectBehaviorDurationDialog = new BottomSheetDialog(Context);
                _selectBehaviorDurationDialog.SetContentView(layout);

                _hoursPicker = layout.FindViewById<NumberPicker>(Resource.Id.select_behavior_duration_hours);
                _minutesPicker = layout.FindViewById<NumberPicker>(Resource.Id.select_behavior_duration_minutes);
                _durationDone = layout.FindViewById<Button>(Resource.Id.select_behavior_duration_done);

                _hoursPicker.MinValue = 0;
                _hoursPicker.MaxValue = 23;

                // Starting at 1, with MaxValue equal to the option count, gives exactly one picker
                // position per label.
                _minutesPicker.MinValue = 1;
                _minutesPicker.MaxValue = _minutePickerOptions.Length;
                _minutesPicker.SetDisplayedValues(_minutePickerOptions);

                var durationTitle = layout.FindViewById<TextView>(Resource.Id.select_behavior_duration_title);
                durationTitle.Text = LocalizedStrings.SelectDuration;

                var hoursTitle = layout.FindViewById<TextView>(Resource.Id.select_behavior_duration_hours_text);
                hoursTitle.Text = LocalizedStrings.Hrs;

                var minsTitle = layout.FindViewById<TextView>(Resource.Id.select_behavior_duration_minutes_text);
                minsTitle.Text = LocalizedStrings.Min;

                _durationDone.Text = LocalizedStrings.Done;
            }
            catch (Exception ex)
            {
                // Setup failures are reported and swallowed, which leaves the fragment running
                // without a usable duration sheet.
                _reportingService.HandledException(ex);
            }
        }
    }
}
