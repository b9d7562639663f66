/*
 * Drives a view that edits a reminder trigger's action state and delay, keeping the current
 * trigger in a BehaviorSubject that both seeds the view and publishes edits through Trigger. When
 * the view is ready, it fills in the action label, help sentence and duration text from the
 * starting trigger. While the view is shown it listens for action and duration taps, and it drops
 * those subscriptions when the view disappears. Each tap opens a picker on the view, and the
 * picker's callback changes the same trigger object, refreshes the labels and republishes it. When
 * the view completes, the subject is completed and disposed.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using VelraNia.Mobile.Domain.Reminders;
using VelraNia.Mobile.UI.Views;

namespace VelraNia.Mobile.UI.Drivers
{
    public class ActionBasedTriggerViewDriver : VelraNia.Mobile.Drivers.ViewDriver<IActionBasedTriggerView>
    {
        private IDisposable _actionTappedSub;
        private IDisposable _durationTappedSub;
        private readonly IReportingService _reportingService;

        /// <summary>
        /// A BehaviorSubject keeps the latest trigger, so the handlers can read it synchronously
        /// through Value, and each new Trigger subscriber receives the current trigger at once.
        /// </summary>
        private readonly BehaviorSubject<BehaviorTrigger> _trigger;
        public IObservable<BehaviorTrigger> Trigger => _trigger;

        public ActionBasedTriggerViewDriver(IActionBasedTriggerView view, IReportingService reporting, BehaviorTrigger trigger)
        {
            _trigger = new BehaviorSubject<BehaviorTrigger>(trigger);
            _reportingService = reporting;

            SetView(view);
        }

        protected override void OnViewReady(IActionBasedTriggerView view)
        {
            var trigger = _trigger.Value;

            view.SetActionType(GetActionText(trigger));
            view.SetHelpText(GetHelpText(trigger));

            // Only the text is used here; for a delay under one minute it is the localized "None"
            // string.
            var (_, duration) = GetDurationText(trigger);
            view.SetDuration(duration);
        }

        protected override void OnViewAppeared(IActionBasedTriggerView view)
        {
            // Any earlier subscription is disposed first, so repeated appear events never leave
            // the handler subscribed twice.
            _actionTappedSub?.Dispose();
            _actionTappedSub = view.ActionTapped.Subscribe(OnActionTapped);

            _durationTappedSub?.Dispose();
            _durationTappedSub = view.DurationTapped.Subscribe(OnDurationTapped);
        }

        protected override void OnViewDisappeared(IActionBasedTriggerView view)
        {
            _actionTappedSub?.Dispose();
            _actionTappedSub = null;

            _durationTappedSub?.Dispose();
            _durationTappedSub = null;
        }

        protected override void OnViewCompleted()
        {
            _trigger.OnCompleted();
            _trigger.Dispose();
        }

        private void OnActionTapped(object sender)
        {
            var view = View;
            var trigger = _trigger.Value;

            // The trigger read above is the instance the subject holds, so the callback edits it
            // in place before republishing it; the callback receives either the chosen state or an
            // exception.
            view.SelectAction(_trigger.Value.BehaviorState, (type, ex) =>
            {
                // On error the trigger keeps its old state and nothing is published.
                if (ex != null)
                {
                    _reportingService.HandledException(ex);
                    view.OnError(LocalizedStrings.SorryButAnErrorOccurredWhileSelectingTheAction);
                    return;
                }

                // The chosen state is stored as its raw value; GetBehaviorValue matches it against
                // int casts of the BehaviorState members.
                trigger.BehaviorState = type;

                view.SetActionType(GetActionText(trigger));
                view.SetHelpText(GetHelpText(trigger));

                //Push back to the instantiating driver
                _trigger.OnNext(trigger);
            });
        }

        private void OnDurationTapped(object sender)
        {
            var view = View;
            var trigger = _trigger.Value;

            var ts = TimeSpan.FromMilliseconds(trigger.DelayMilliseconds);

            view.SelectDuration(ts, (timespanValue, ex) =>
            {
                if (ex != null)
                {
                    _reportingService.HandledException(ex);
                    view.OnError(LocalizedStrings.SorryButAnErrorOccurredWhileSelectingTheTime);
                    return;
                }

                // The long cast truncates any fractional milliseconds.
                trigger.DelayMilliseconds = (long)(timespanValue.TotalMilliseconds);
                // The help sentence embeds the duration, so it must be rebuilt; the action label
                // does not depend on the delay and is left as it is.
                view.SetHelpText(GetHelpText(trigger));

                var (_, duration) = GetDurationText(trigger);
                view.SetDuration(duration);

                //Push back to the instantiating driver
                _trigger.OnNext(trigger);
            });
        }

        private string GetActionText(BehaviorTrigger trigger)
        {
            return GetBehaviorValue(trigger,
                                    LocalizedStrings.ClockingIn,
                                    LocalizedStrings.ClockingOut,
                                    LocalizedStrings.StartingBreak);
        }

        /// <summary>
        /// Returns whether the delay has any whole hours or minutes, plus the text to show. For
        /// example, 5400000 ms gives 1 and 30, which becomes "1 hour, 30 minutes"; 60000 ms gives
        /// "1 minute"; 30000 ms gives (false, None).
        /// </summary>
        private (bool, string) GetDurationText(BehaviorTrigger trigger)
        {
            var (hours, minutes) = GetHoursAndMinutesFromTrigger(trigger);

            if (hours <= 0 && minutes <= 0)
            {
                return (false, LocalizedStrings.None);
            }

            var hourStr = $"{hours} {GetTimeExpression(hours, LocalizedStrings.Hour.ToLower(), LocalizedStrings.Hours.ToLower())}";
            var minuteStr = $"{minutes} {GetTimeExpression(minutes, LocalizedStrings.Minute.ToLower(), LocalizedStrings.Minutes.ToLower())}";

            if (hours <= 0)
            {
                return (true, minuteStr);
            }

            if (minutes <= 0)
            {
                return (true, hourStr);
            }

            return (true, hourStr + ", " + minuteStr);
        }

        private string GetHelpText(BehaviorTrigger trigger)
        {
            var action = GetBehaviorValue(trigger,
                                          LocalizedStrings.ClockIn.ToLower(),
                                          LocalizedStrings.ClockOut.ToLower(),
                                          LocalizedStrings.StartABreak.ToLower());

            var (hasDuration, formattedDuration) = GetDurationText(trigger);
            // With no duration, the sentence uses "immediately" instead.
            var duration = hasDuration ? formattedDuration.ToLower() : LocalizedStrings.Immediately.ToLower();

            // Format argument 0 is the duration and argument 1 is the action.
            return string.Format(LocalizedStrings.RemindMeStringAfterString, duration, action);
        }

        private (int, int) GetHoursAndMinutesFromTrigger(BehaviorTrigger trigger)
        {
            var ts = TimeSpan.FromMilliseconds(trigger.DelayMilliseconds);

            // These are time components, not totals, so days and seconds are dropped: a 25-hour
            // delay yields (1, 0).
            return (ts.Hours, ts.Minutes);
        }

        private string GetBehaviorValue(BehaviorTrigger trigger,
                                        string clockedIn,
                                        string clockedOut,
                                        string onBreak)
        {
            switch (trigger.BehaviorState)
            {
                case (int)BehaviorState.ClockedIn:
                    return clockedIn;
                case (int)BehaviorState.ClockedOut:
                    return clockedOut;
                case (int)BehaviorState.OnBreak:
                    return onBreak;
                // An unrecognised state gives an empty action, so the help sentence has no action
                // word.
                default:
                    return string.Empty;
            }
        }

        private string GetTimeExpression(int duration, string type, string typePlural)
        {
            // Only exactly 1 takes the singular form; zero parts are never shown, because
            // GetDurationText leaves them out.
            if (duration == 1)
            {
                return type;
            }

            return typePlural;
        }
    }
}
