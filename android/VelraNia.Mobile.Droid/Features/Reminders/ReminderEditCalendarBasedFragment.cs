/*
 * Shows and edits the calendar-based trigger of a reminder: date, time, repeat type, weekly days
 * and the clock states in which it may be sent. Taps on the five value fields are pushed into
 * Subjects that are exposed as observables. The subscriber then calls a Select method, which opens
 * a picker dialog and reports the choice through a callback taking the value and an exception. The
 * subscriber then writes display text back through the Set label methods. OnViewReady must have
 * run before any Set method, since it assigns the text view fields they write to.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Domain.Reminders;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Views;
using VelraNia.Mobile.WebApi;
using System;
using System.Linq;
using System.Reactive.Subjects;
using VelraNia.Mobile.Droid.Helpers;
using static VelraNia.Mobile.Droid.Common.Dialogs;

namespace VelraNia.Mobile.Droid.Features.Reminders
{
    /// <summary>
    /// Implements ICalendarBasedTriggerView for the code driving this screen, and
    /// View.IOnClickListener as a second route for taps.
    /// </summary>
    public class ReminderEditCalendarBasedFragment : DrivenFragment, ICalendarBasedTriggerView, View.IOnClickListener
    {
        private TextView _date;
        private TextView _time;
        private TextView _repeatTypeTextView;
        private TextView _repeatOnDaysTextView;
        private TextView _sendWhenTextView;
        private LinearLayout _weeklyDaysLayout;

        /// <summary>
        /// Each Subject is private and exposed only read-only below, so only this fragment can emit
        /// taps.
        /// </summary>
        private readonly Subject<Object> _reminderDateTap = new Subject<Object>();
        private readonly Subject<Object> _reminderTimeTap = new Subject<Object>();
        private readonly Subject<Object> _reminderTypeTap = new Subject<Object>();
        private readonly Subject<Object> _daysOfWeekTap = new Subject<Object>();
        private readonly Subject<Object> _stateFiltersTap = new Subject<Object>();

        public IObservable<Object> ReminderDateTap => _reminderDateTap;

        public IObservable<Object> ReminderTimeTap => _reminderTimeTap;

        public IObservable<Object> RepeatingTypeTap => _reminderTypeTap;

        public IObservable<Object> DaysOfWeekTap => _daysOfWeekTap;

        public IObservable<Object> StateFiltersTap => _stateFiltersTap;

        /// <summary>
        /// Satisfies ITaggedView with the fragment's own Tag, the tag it was added under in the
        /// fragment manager.
        /// </summary>
        string ITaggedView.Tag => Tag;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.ReminderEditCalendarBasedFragment, container, false);
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            base.OnViewReady(view, savedInstanceState);

            // These IDs must exist in the inflated layout; otherwise FindViewById returns null and
            // the calls below throw.
            _date = view.FindViewById<TextView>(Resource.Id.ReminderDate);
            _time = view.FindViewById<TextView>(Resource.Id.ReminderTime);
            _repeatTypeTextView = view.FindViewById<TextView>(Resource.Id.RepeatType);
            _repeatOnDaysTextView = view.FindViewById<TextView>(Resource.Id.RepeatOnDays);
            _sendWhenTextView = view.FindViewById<TextView>(Resource.Id.SendWhen);
            _weeklyDaysLayout = view.FindViewById<LinearLayout>(Resource.Id.WeeklyDaysLayout);

            // Binds each value field to its tap stream; the label views below only receive
            // localized text and emit nothing.
            _date.SetOnClickObserver(_reminderDateTap);
            _time.SetOnClickObserver(_reminderTimeTap);
            _repeatTypeTextView.SetOnClickObserver(_reminderTypeTap);
            _repeatOnDaysTextView.SetOnClickObserver(_daysOfWeekTap);
            _sendWhenTextView.SetOnClickObserver(_stateFiltersTap);

            var reminderTimeLabel = view.FindViewById<TextView>(Resource.Id.ReminderTimeLabel);
            reminderTimeLabel.Text = LocalizedStrings.Time;

            var reminderDateLabel = view.FindViewById<TextView>(Resource.Id.ReminderDateLabel);
            reminderDateLabel.Text = LocalizedStrings.DateAndTime;

            var remindIntervalLabel = view.FindViewById<TextView>(Resource.Id.RepeatIntervalLabel);
            remindIntervalLabel.Text = LocalizedStrings.RepeatInterval;

            var remindEveryLabel = view.FindViewById<TextView>(Resource.Id.RepeatOnLabel);
            remindEveryLabel.Text = LocalizedStrings.On;

            var triggerLabel = view.FindViewById<TextView>(Resource.Id.SendWhenLabel);
            triggerLabel.Text = LocalizedStrings.Conditions;

            var sendNotificationLabel = view.FindViewById<TextView>(Resource.Id.SendWhenSelect);
            sendNotificationLabel.Text = LocalizedStrings.SendReminder;
        }

        public void SelectReminderDate(DateTime currentDate, Action<DateTime, Exception> callback)
        {
            // The dialog calls back only with a chosen date, and the exception argument is always
            // null on this path.
            var dp = Common.Dialogs.PickDate(Context, currentDate, (d) =>
            {
                callback(d, null);
            });
            // MinDate is the current instant in milliseconds, so days before today cannot be
            // picked. It is set after the dialog is created but before Show.
            dp.DatePicker.MinDate = Java.Util.Calendar.Instance.TimeInMillis;

            dp.Show();
        }


        public void SelectReminderTime(TimeSpan currentTime, Action<TimeSpan, Exception> callback)
        {
            // Works like SelectReminderDate but with no lower bound, so any time of day can be
            // chosen.
            var tp = Common.Dialogs.PickTime(Context, currentTime, (t) =>
            {
                callback(t, null);
            });

            tp.Show();
        }

        public void SelectRepeatingType(RepeatingType currentType, Action<RepeatingType, Exception> callback)
        {
            try
            {
                // The integer handed to the dialog is the enum value plus one, and the chosen
                // index comes back minus one, so the two conversions cancel. An enum value of 1
                // goes out as 2, and a pick of 2 returns as (RepeatingType)1. The three items must
                // stay in this order for that mapping to hold.
                var sd = Common.Dialogs.SingleSelect(
                    Context,
                    LocalizedStrings.SelectRepeatType,
                    (int)currentType + 1,
                    (i, s) =>
                    {
                        var rt = i - 1;
                        callback((RepeatingType)rt, null);
                    },
                    LocalizedStrings.None,
                    LocalizedStrings.Daily,
                    LocalizedStrings.Weekly
                );

                sd.Show();
            }
            catch (Exception ex)
            {
                // A failure while building or showing the dialog is reported with the unchanged
                // current type, so the caller keeps its old value.
                callback(currentType, ex);
            }
        }

        public void SelectDaysOfWeek(RepeatDaysFlags currentDayFlags, Action<RepeatDaysFlags, Exception> callback)
        {

            try
            {
                // Each day starts ticked when its flag is set in currentDayFlags, so the dialog
                // opens on the stored selection.
                var md = Common.Dialogs.MultiSelect(
                    Context,
                    LocalizedStrings.SelectDays,
                    items =>
                    {
                        // Aggregate without a seed throws on an empty sequence, so a null or empty
                        // selection returns None before reaching it.
                        if (items.IsNullOrEmpty())
                        {
                            callback(RepeatDaysFlags.None, null);
                            return;
                        }
                        // ORs the chosen day flags into one value; picking Monday and Wednesday
                        // gives Mon | Wed.
                        var flags = items.Select(f => f.Value).Aggregate((af, bf) => af | bf);
                        callback(flags, null);
                    },
                    new MultiSelectItem<RepeatDaysFlags>()
                    {
                        IsSelected = currentDayFlags.HasFlag(RepeatDaysFlags.Sun),
                        Text = LocalizedStrings.Sunday,
                        Value = RepeatDaysFlags.Sun
                    },
                    new MultiSelectItem<RepeatDaysFlags>()
                    {
                        IsSelected = currentDayFlags.HasFlag(RepeatDaysFlags.Mon),
                        Text = LocalizedStrings.Monday,
                        Value = RepeatDaysFlags.Mon
                    },
                    new MultiSelectItem<RepeatDaysFlags>()
                    {
                        IsSelected = currentDayFlags.HasFlag(RepeatDaysFlags.Tue),
                        Text = LocalizedStrings.Tuesday,
                        Value = RepeatDaysFlags.Tue
                    },
                    new MultiSelectItem<RepeatDaysFlags>()
                    {
                        IsSelected = currentDayFlags.HasFlag(RepeatDaysFlags.Wed),
                        Text = LocalizedStrings.Wednesday,
                        Value = RepeatDaysFlags.Wed
                    },
                    new MultiSelectItem<RepeatDaysFlags>()
                    {
                        IsSelected = currentDayFlags.HasFlag(RepeatDaysFlags.Thu),
                        Text = LocalizedStrings.Thursday,
                        Value = RepeatDaysFlags.Thu
                    },
                    new MultiSelectItem<RepeatDaysFlags>()
                    {
                        IsSelected = currentDayFlags.HasFlag(RepeatDaysFlags.Fri),
                        Text = LocalizedStrings.Friday,
                        Value = RepeatDaysFlags.Fri
                    },
                    new MultiSelectItem<RepeatDaysFlags>()
                    {
                        IsSelected = currentDayFlags.HasFlag(RepeatDaysFlags.Sat),
                        Text = LocalizedStrings.Saturday,
                        Value = RepeatDaysFlags.Sat
                    }
                );

                md.Show();
            }
            catch (Exception ex)
            {
                // Reports the failure with the flags the caller passed in, leaving its state as it
                // was.
                callback(currentDayFlags, ex);
            }
        }

        public void SelectStateFilters(StateFilter[] currentStates, Action<StateFilter[], Exception> callback)
        {
            try
            {
                // Pre-selection uses Contains on currentStates. A null array makes Contains throw,
                // and the catch below turns that into a callback with the same null array and the
                // exception.
                var md = Common.Dialogs.MultiSelect(
                    Context,
                    LocalizedStrings.OnlySendReminderWhenIm,
                    items =>
                    {
                        // Returns the chosen states as an array; with no item ticked the array is
                        // empty.
                        var sf = items.Select(s => s.Value).ToArray();
                        callback(sf, null);
                    },
                    new MultiSelectItem<StateFilter>()
                    {
                        IsSelected = currentStates.Contains(StateFilter.ClockedIn),
                        Text = LocalizedStrings.ClockedIn,
                        Value = StateFilter.ClockedIn
                    },
                    new MultiSelectItem<StateFilter>()
                    {
                        IsSelected = currentStates.Contains(StateFilter.Break),
                        Text = LocalizedStrings.OnBreak,
                        Value = StateFilter.Break
                    },
                    new MultiSelectItem<StateFilter>()
                    {
                        IsSelected = currentStates.Contains(StateFilter.ClockedOut),
                        Text = LocalizedStrings.ClockedOut,
                        Value = StateFilter.ClockedOut
                    }
                );

                md.Show();
            }
            catch (Exception ex)
            {
                callback(currentStates, ex);
            }
        }

        /// <summary>
        /// The label setters only write text, so dates, times and lists are formatted by the caller
        /// before they arrive here.
        /// </summary>
        public void SetRemindOnDateLabel(String label)
        {
            _date.Text = label;
        }

        public void SetRemindOnTimeLabel(String label)
        {
            _time.Text = label;
        }

        public void SetRepeatTypeLabel(String label)
        {
            _repeatTypeTextView.Text = label;
        }

        public void SetWeeklyRepeatDaysLabel(String label)
        {
            _repeatOnDaysTextView.Text = label;
        }

        public void SetFilterLabel(String label)
        {
            _sendWhenTextView.Text = label;
        }

        /// <summary>
        /// Gone rather than Invisible removes the weekly row from the layout, so the fields below
        /// it close the gap.
        /// </summary>
        public void SetWeeklyDaysVisible(Boolean isVisible)
        {
            if (isVisible)
                _weeklyDaysLayout.Visibility = ViewStates.Visible;
            else
                _weeklyDaysLayout.Visibility = ViewStates.Gone;
        }
        /// <summary>
        /// Errors are shown as a short toast using the fragment's Context.
        /// </summary>
        public override void OnError(string message)
        {
            Toast.MakeText(Context, message, ToastLength.Short).Show();
        }

        /// <summary>
        /// Emits the fragment itself into the matching stream for the date, time and repeat type
        /// IDs. Clicks on any other view, including the days and conditions fields, do nothing
        /// here.
        /// </summary>
        public void OnClick(View v)
        {
            switch (v.Id)
            {
                case Resource.Id.ReminderDate:
                    _reminderDateTap.OnNext(this);
                    break;
                case Resource.Id.ReminderTime:
                    _reminderTimeTap.OnNext(this);
                    break;
                case Resource.Id.RepeatType:
                    _reminderTypeTap.OnNext(this);
                    break;
            }
        }
    }
}
