/*
 * Drives a calendar reminder-trigger editor screen: it keeps one CalendarTrigger in a
 * BehaviorSubject, fills the view's labels from it, and turns each tap on the view into a picker
 * request. Each picker callback changes that same trigger object in place, refreshes the matching
 * label and pushes the trigger again through Trigger, so listeners see every accepted edit. Tap
 * subscriptions exist only between view appear and disappear, and completing the view ends the
 * Trigger stream.
 */
using VelraNia.Mobile.Domain.Reminders;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.UI.Views;
using VelraNia.Mobile.UI.ViewModels;
using VelraNia.Mobile.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;

namespace VelraNia.Mobile.UI.Drivers
{
    public class CalendarBasedTriggerViewDriver : ViewDriver<ICalendarBasedTriggerView>
    {
        /// <summary>
        /// One handle per tap stream, kept so a later appear or disappear can dispose it; null
        /// means not subscribed.
        /// </summary>
        private IDisposable _dowSub, _reminderDateSub, _reminderTimeSub, _repeatTypeSub, _stateFiltersSub;
        private readonly IReportingService _reportingService;
        /// <summary>
        /// Holds the trigger being edited; subscribers to Trigger get the current value at once and
        /// then each edit.
        /// </summary>
        private readonly BehaviorSubject<CalendarTrigger> _trigger;
        public IObservable<CalendarTrigger> Trigger => _trigger;

        public CalendarBasedTriggerViewDriver(ICalendarBasedTriggerView view, CalendarTrigger trigger, IReportingService reporting)
        {
            _trigger = new BehaviorSubject<CalendarTrigger>(trigger);
            _reportingService = reporting;
            SetView(view);
        }

        protected override void OnViewReady(ICalendarBasedTriggerView view)
        {
            // Reads the subject's current value so every label starts from the trigger the driver
            // was seeded with or last edited.
            var trigger = _trigger.Value;

            view.SetFilterLabel(GetFilterText(trigger));
            view.SetRemindOnDateLabel(GetTriggerDateText(trigger));
            view.SetRemindOnTimeLabel(GetTriggerTimeText(trigger));
            view.SetRepeatTypeLabel(GetRepeatTypeText(trigger));
            view.SetWeeklyRepeatDaysLabel(GetWeeklyDaysText(trigger));
            view.SetWeeklyDaysVisible(GetWeekDaysIsVisible(trigger));
        }

        protected override void OnViewAppeared(ICalendarBasedTriggerView view)
        {
            // Any earlier handle is disposed before resubscribing, so appearing twice in a row
            // does not run a tap handler twice.
            _dowSub?.Dispose();
            _dowSub = view.DaysOfWeekTap.Subscribe(OnDaysOfWeekTapped);

            _reminderDateSub?.Dispose();
            _reminderDateSub = view.ReminderDateTap.Subscribe(OnTriggerDateTapped);

            _reminderTimeSub?.Dispose();
            _reminderTimeSub = view.ReminderTimeTap.Subscribe(OnTriggerTimeTapped);

            _repeatTypeSub?.Dispose();
            _repeatTypeSub = view.RepeatingTypeTap.Subscribe(OnRepeatTypeTapped);

            _stateFiltersSub?.Dispose();
            _stateFiltersSub = view.StateFiltersTap.Subscribe(OnFiltersTapped);

        }

        protected override void OnViewDisappeared(ICalendarBasedTriggerView view)
        {
            // Handles are nulled after disposal so the null-conditional disposes in OnViewAppeared
            // and here do nothing on a second pass.
            _dowSub?.Dispose();
            _dowSub = null;

            _reminderDateSub?.Dispose();
            _reminderDateSub = null;

            _reminderTimeSub?.Dispose();
            _reminderTimeSub = null;

            _repeatTypeSub?.Dispose();
            _repeatTypeSub = null;

            _stateFiltersSub?.Dispose();
            _stateFiltersSub = null;

        }

        protected override void OnViewCompleted()
        {
            // Completing before disposing lets Trigger subscribers see the end of the stream; the
            // subject can't be used after this.
            _trigger.OnCompleted();
            _trigger.Dispose();
        }

        private void OnTriggerDateTapped(object sender)
        {
            var trigger = _trigger.Value;
            var view = View;
            // The picker starts on the stored day; its answer arrives through the callback, where
            // a non-null exception means no usable date.
            view.SelectReminderDate(trigger.TriggerDate.Date, (date, ex) =>
            {
                if (ex != null)
                {
                    OnCallbackError(ex, view);
                    return;
                }

                // Only the day is replaced: with a stored time of 09:30, the picked day plus 09:30
                // keeps the reminder at 09:30.
                var time = trigger.TriggerDate.TimeOfDay;
                trigger.TriggerDate = date.Add(time);
                View.SetRemindOnDateLabel(GetTriggerDateText(trigger));
                // The same mutated instance is pushed again, so subscribers receive one object
                // whose fields have changed.
                _trigger.OnNext(trigger);
            });
        }

        private void OnTriggerTimeTapped(object sender)
        {
            var trigger = _trigger.Value;
            var view = View;
            view.SelectReminderTime(trigger.TriggerDate.TimeOfDay, (time, ex) =>
            {
                if (ex != null)
                {
                    OnCallbackError(ex, view);
                    return;
                }

                // The inverse of the date edit: the stored day is kept and only the time of day
                // comes from the picker.
                var date = trigger.TriggerDate.Date;
                trigger.TriggerDate = date.Add(time);
                View.SetRemindOnTimeLabel(GetTriggerTimeText(trigger));
                _trigger.OnNext(trigger);
            });
        }

        private void OnRepeatTypeTapped(object sender)
        {
            var trigger = _trigger.Value;
            var view = View;
            // RecurrenceType is stored as an int and cast to the RepeatingType enum for the picker
            // and back on return, so the two must share numeric values.
            view.SelectRepeatingType((RepeatingType)trigger.RecurrenceType, (type, ex) =>
            {
                if (ex != null)
                {
                    OnCallbackError(ex, view);
                    return;
                }

                trigger.RecurrenceType = (int)type;
                View.SetRepeatTypeLabel(GetRepeatTypeText(trigger));
                // The weekday row is shown only for Weekly, matching GetWeekDaysIsVisible used on
                // first display.
                View.SetWeeklyDaysVisible(type == RepeatingType.Weekly);
                _trigger.OnNext(trigger);
            });
        }

        private void OnDaysOfWeekTapped(object sender)
        {
            var trigger = _trigger.Value;
            var view = View;
            view.SelectDaysOfWeek(trigger.RepeatDays, (flags, ex) =>
            {
                if (ex != null)
                {
                    OnCallbackError(ex, view);
                    return;
                }

                // An empty day set is rejected: the trigger is left unchanged, nothing is pushed,
                // and the user sees a prompt to pick at least one day.
                if (flags == RepeatDaysFlags.None)
                {
                    view.OnError(LocalizedStrings.PleaseSelectAtLeastOneDay);
                    return;
                }
                trigger.RepeatDays = flags;
                View.SetWeeklyRepeatDaysLabel(GetWeeklyDaysText(trigger));
                _trigger.OnNext(trigger);
            });
        }

        private void OnFiltersTapped(object sender)
        {
            var trigger = _trigger.Value;
            var view = View;
            // The stored bit flags are turned into a StateFilter array because the picker works
            // with that form.
            var filters = GetFiltersFromFlags(trigger.Filters);
            view.SelectStateFilters(filters, (result, ex) =>
            {
                if (ex != null)
                {
                    OnCallbackError(ex, view);
                    return;
                }

                // The picker's array is folded back into flags; an empty or null result clears all
                // filters.
                trigger.Filters = GetFlagsFromFilters(result);
                View.SetFilterLabel(GetFilterText(trigger));
                _trigger.OnNext(trigger);
            });
        }

        #region text helpers

        private bool GetWeekDaysIsVisible(CalendarTrigger trigger)
        {
            return trigger.RecurrenceType == CalendarTrigger.RecurrenceTypeWeekly;
        }

        /// <summary>
        /// Collects the label of each set day flag and joins them with a comma and space, so
        /// Mon|Wed gives the Mon and Wed labels joined; with no day set the tap prompt is shown.
        /// </summary>
        private string GetWeeklyDaysText(CalendarTrigger trigger)
        {
            var labels = new List<string>();
            var flags = trigger.RepeatDays;
            var map = new Dictionary<RepeatDaysFlags, string>
            {
                { RepeatDaysFlags.Sun, LocalizedStrings.Sun },
                { RepeatDaysFlags.Mon, LocalizedStrings.Mon },
                { RepeatDaysFlags.Tue, LocalizedStrings.Tue },
                { RepeatDaysFlags.Wed, LocalizedStrings.Wed },
                { RepeatDaysFlags.Thu, LocalizedStrings.Thu },
                { RepeatDaysFlags.Fri, LocalizedStrings.Fri },
                { RepeatDaysFlags.Sat, LocalizedStrings.Sat },
            };
            foreach (var kvp in map)
            {
                if (flags.HasFlag(kvp.Key))
                    labels.Add(kvp.Value);
            }

            return labels.Count > 0
                ? string.Join(", ", labels)
                : LocalizedStrings.TapToSelectDays;
        }

        private string GetRepeatTypeText(CalendarTrigger trigger)
        {
            var map = new Dictionary<int, string>
            {
                { CalendarTrigger.RecurrenceTypeNone, LocalizedStrings.None },
                { CalendarTrigger.RecurrenceTypeDaily, LocalizedStrings.Daily },
                { CalendarTrigger.RecurrenceTypeWeekly, LocalizedStrings.Weekly },
            };
            // An unknown RecurrenceType value falls back to the None label instead of throwing.
            return map.TryGetValue(trigger.RecurrenceType, out var name) ? name : map[CalendarTrigger.RecurrenceTypeNone];
        }

        private string GetTriggerDateText(CalendarTrigger trigger)
        {
            // Invariant culture fixes the format, so the month abbreviation follows the pattern
            // and not the device language.
            return trigger.TriggerDate.ToString("MMM d", System.Globalization.CultureInfo.InvariantCulture);
        }

        private string GetTriggerTimeText(CalendarTrigger trigger)
        {
            // The 12-hour pattern with invariant culture turns 14:05 into "2:05 PM".
            return trigger.TriggerDate.ToString("h:mm tt", System.Globalization.CultureInfo.InvariantCulture);
        }

        private string GetFilterText(CalendarTrigger trigger)
        {
            // Zero filters reads as Always, one uses the single-filter format, and more build a
            // list ending in the Or word.
            var filters = GetFiltersFromFlags(trigger.Filters);
            if (filters.Length == 0)
                return LocalizedStrings.Always;

            if (filters.Length == 1)
            {
                var filter = filters[0];
                var text = GetSelectedFilterText(filter);
                return string.Format(LocalizedStrings.OnlyWhenImString, text);
            }

            // With ClockedIn and OnBreak this yields the WhenIm text, " ", the ClockedIn text,
            // ",", " ", the Or text, " ", then the OnBreak text.
            var allButLast = filters.Take(filters.Length - 1);
            var last = filters.Last();

            var sb = new System.Text.StringBuilder(LocalizedStrings.WhenIm);
            foreach (var filter in allButLast)
            {
                var text = GetSelectedFilterText(filter);
                sb.Append(" ");
                sb.Append(text);
                sb.Append(",");
            }
            var resultLast = GetSelectedFilterText(last);
            sb.Append(" ");
            sb.Append(LocalizedStrings.Or);
            sb.Append(" ");
            sb.Append(resultLast);
            return sb.ToString();
        }

        private FilterFlags GetFlagsFromFilters(StateFilter[] filters)
        {
            if (filters.IsNullOrEmpty())
                return FilterFlags.None;

            // Each StateFilter is cast by its numeric value to FilterFlags and the results are
            // OR-ed; Distinct drops repeats, and the seedless Aggregate is reached only with at
            // least one item.
            return filters.Distinct()
                .Select(sf => (FilterFlags)sf)
                .Aggregate((FilterFlags a, FilterFlags b) => a | b);
        }

        private StateFilter[] GetFiltersFromFlags(FilterFlags flags)
        {
            // The local iterator yields in the fixed order ClockedIn, ClockedOut, OnBreak, which
            // sets the order used in labels and picker input.
            return EnumerateSelectedFilters().EmptyIfNull().ToArray();

            System.Collections.Generic.IEnumerable<StateFilter> EnumerateSelectedFilters()
            {
                if (flags.HasFlag(FilterFlags.ClockedIn))
                    yield return StateFilter.ClockedIn;
                if (flags.HasFlag(FilterFlags.ClockedOut))
                    yield return StateFilter.ClockedOut;
                if (flags.HasFlag(FilterFlags.OnBreak))
                    yield return StateFilter.OnBreak;
            }
        }

        private string GetSelectedFilterText(StateFilter filter)
        {
            return GetTextFromFilter(filter, LocalizedStrings.ClockedIn, LocalizedStrings.ClockedOut, LocalizedStrings.OnBreak);
        }

        private string GetTextFromFilter(StateFilter filter, string clockedIn, string clockedOut, string onBreak)
        {
            switch (filter)
            {
                case StateFilter.ClockedIn: return clockedIn;
                case StateFilter.ClockedOut: return clockedOut;
                case StateFilter.OnBreak: return onBreak;
                // An unrecognized filter gives an empty string, which still takes a slot in the
                // filter text.
                default: return string.Empty;
            }
        }

        #endregion

        private void OnCallbackError(Exception ex, IView view)
        {
            // The exception is reported first, and then the user sees only a generic message
            // rather than the exception's own text.
            _reportingService.HandledException(ex);
            view.OnError(LocalizedStrings.SorryAnErrorOccurred);
        }
    }
}
