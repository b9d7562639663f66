/*
 * Drives the screen that creates or edits one reminder. When the view is ready, it either builds a
 * new unscheduled reminder with a calendar trigger or loads the one it was given, then fills in
 * the name and notes. It mounts a child trigger editor for the reminder's trigger type under one
 * container key. Switching type swaps in the other child driver, and the last trigger of each type
 * is cached so that switching back keeps its edits. Child drivers emit trigger updates that
 * overwrite the reminder's trigger. Saving validates the input, reports an event, persists a new
 * Reminder built from the view and pops the screen.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Domain.Reminders;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Services.Reminders;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.Drivers
{
    using Locale = VelraNia.Mobile.UI;

    public class ReminderEditViewDriver : ContainingViewDriver<IReminderEditView>
    {
        /// <summary>
        /// The same key is passed to SetChildView for both trigger types, so both kinds of trigger
        /// editor use one container slot.
        /// </summary>
        private const string TriggerContainerKey = "trigger";

        private readonly Func<BehaviorTrigger, ActionBasedTriggerViewDriver> _getActionViewDriver;
        private readonly Func<CalendarTrigger, CalendarBasedTriggerViewDriver> _getCalendarViewDriver;
        private readonly IReminderService _reminderService;
        private readonly User _user;
        private readonly IReportingService _reportingService;

        private IDisposable _addSub;
        private IDisposable _deleteSub;
        private IDisposable _triggerTypeSub;
        private IDisposable _triggerUpdateSub;
        /// <summary>
        /// Re-creates the subscription to the current child driver's Trigger stream. It is stored
        /// so that OnViewAppeared can subscribe again after OnViewDisappeared disposed the
        /// subscription. It stays null if no trigger editor was ever mounted.
        /// </summary>
        private Func<IDisposable> _subscribeTrigger;

        private Reminder _reminder;
        /// <summary>
        /// One cached trigger per type. Toggling from calendar to action and back hands the same
        /// trigger object to the new child driver instead of fresh defaults.
        /// </summary>
        private BehaviorTrigger _cachedBt;
        private CalendarTrigger _cachedCt;

        public ReminderEditViewDriver(IReminderEditView view,
                                      Func<BehaviorTrigger, ActionBasedTriggerViewDriver> getActionViewDriver,
                                      Func<CalendarTrigger, CalendarBasedTriggerViewDriver> getCalendarViewDriver,
                                      IReminderService reminderService,
                                      User user,
                                      IReportingService reporting,
                                      Reminder reminder)
        {
            _getActionViewDriver = getActionViewDriver;
            _getCalendarViewDriver = getCalendarViewDriver;
            _user = user;
            _reminderService = reminderService;
            _reportingService = reporting;
            _reminder = reminder;

            // Make sure we do this last
            SetView(view);
        }

        protected override void OnViewReady(IReminderEditView view)
        {
            // A null reminder means add mode. The new reminder starts with an enabled calendar
            // trigger dated now, and no delete button is shown.
            if (_reminder == null)
            {
                _reminder = new Reminder
                {
                    EmployeeId = _user.EmployeeId,
                    IsScheduled = false,
                    Trigger = new CalendarTrigger
                    {
                        Enabled = true,
                        TriggerDate = DateTime.Now,
                        Filters = FilterFlags.None
                    }
                };

                view.ViewTitle = Locale.LocalizedStrings.AddReminder;
            }
            else
            {
                view.ViewTitle = Locale.LocalizedStrings.EditReminder;
                view.ShowDelete();
            }

            view.Name = _reminder.Name;
            view.Notes = _reminder.Message;

            // A trigger of neither type, including null, mounts no child editor and leaves
            // _subscribeTrigger null.
            switch (_reminder.Trigger)
            {
                case BehaviorTrigger _:
                    _cachedBt = (BehaviorTrigger)_reminder.Trigger;
                    view.SetInitialReminderType(ReminderType.ActionBased);
                    // The trigger was just cached, so the child driver created here edits the
                    // reminder's existing trigger object.
                    ReminderTriggerChanged(ReminderType.ActionBased);
                    break;
                case CalendarTrigger _:
                    _cachedCt = (CalendarTrigger)_reminder.Trigger;
                    view.SetInitialReminderType(ReminderType.CalendarBased);
                    ReminderTriggerChanged(ReminderType.CalendarBased);
                    break;
            }
        }

        protected override void OnViewAppeared(IReminderEditView view)
        {
            _addSub?.Dispose();
            // Each handler is disposed before it is re-subscribed, so a repeated appear without a
            // disappear does not attach duplicate handlers.
            _addSub = view.SaveTapped.Subscribe(v => SaveReminder());

            _deleteSub?.Dispose();
            _deleteSub = view.DeleteTapped.Subscribe(async v => await DeleteReminder());

            _triggerTypeSub?.Dispose();
            _triggerTypeSub = view.ReminderTypeChanged.Subscribe(v => ReminderTriggerChanged(v));

            _triggerUpdateSub?.Dispose();
            // Restores the trigger subscription for whichever child driver ReminderTriggerChanged
            // last chose. It yields null when there is none.
            _triggerUpdateSub = _subscribeTrigger?.Invoke();
        }

        protected override void OnViewDisappeared(IReminderEditView view)
        {
            _addSub?.Dispose();
            _addSub = null;

            _deleteSub?.Dispose();
            _deleteSub = null;

            _triggerTypeSub?.Dispose();
            _triggerTypeSub = null;

            _triggerUpdateSub?.Dispose();
            _triggerUpdateSub = null;
        }

        /// <summary>
        /// Updates the cache for the emitted type so its edits survive a type switch. It also makes
        /// the latest emission the reminder's trigger.
        /// </summary>
        private void OnReminderTriggerUpdated(ReminderTrigger trigger)
        {
            switch (trigger)
            {
                case BehaviorTrigger _: _cachedBt = (BehaviorTrigger)trigger; break;
                case CalendarTrigger _: _cachedCt = (CalendarTrigger)trigger; break;
            }

            _reminder.Trigger = trigger;
        }

        private void SaveReminder()
        {
            var view = View;

            if (string.IsNullOrWhiteSpace(view.Name))
            {
                view.Alert(Locale.LocalizedStrings.ReminderNeedsATitle, Locale.LocalizedStrings.PleaseProvideATitleForTheReminder);
                return;
            }

            // Only the current trigger is checked. A weekly calendar trigger with no repeat days
            // is rejected, and nothing is saved.
            if (_reminder.Trigger is CalendarTrigger calendarTrigger
             && calendarTrigger.RecurrenceType == RecurrenceType.Weekly
             && calendarTrigger.RepeatDays == RepeatDaysFlags.None)
            {
                view.Alert(Locale.LocalizedStrings.BeforeWereFinished, Locale.LocalizedStrings.WeeklyRemindersRequiresAtLeastOneDayOfTheWeekToBeSelected);
                return;
            }

            try
            {
                // The new Reminder shares the same Trigger object, so setting Enabled below also
                // changes _reminder.Trigger and the cached trigger.
                var reminder = GetReminder(view);

                // The event is reported before saving, so "Reminder Saved" is logged even if the
                // service then throws. ReminderSaving swallows its own reporting errors.
                ReminderSaving(reminder);

                reminder.Trigger.Enabled = true; // Setting it to active upon save, since they're saving
                _reminderService.SaveReminder(reminder);

                // The view is popped only after a successful save. On an exception the screen
                // stays open and shows an error.
                view.Pop();
            }
            catch (Exception ex)
            {
                _reportingService.HandledException(ex);
                view.OnError(Locale.LocalizedStrings.SorryButAnErrorHasOccurred);
            }
        }

        private void ReminderTriggerChanged(ReminderType type)
        {
            switch (type)
            {
                case ReminderType.ActionBased:
                    if (_cachedBt == null)
                    {
                        // Defaults to a not-tracking state with an 8-hour delay: 8 × 3,600,000 =
                        // 28,800,000 ms.
                        _cachedBt = new BehaviorTrigger
                        {
                            BehaviorState = (int)BehaviorState.NotTracking,
                            DelayMilliseconds = (long)TimeSpan.FromHours(8).TotalMilliseconds,
                            Enabled = true,
                        };
                    }

                    var actionDriver = _getActionViewDriver(_cachedBt);

                    // The old subscription is disposed first, so the previous child editor can no
                    // longer overwrite the reminder's trigger. This also runs from OnViewReady,
                    // before the view appears.
                    _triggerUpdateSub?.Dispose();
                    _subscribeTrigger = () => actionDriver.Trigger.Subscribe(OnReminderTriggerUpdated);
                    _triggerUpdateSub = _subscribeTrigger();

                    SetChildView(actionDriver.View, TriggerContainerKey);
                    break;
                case ReminderType.CalendarBased:
                    if (_cachedCt == null)
                    {
                        _cachedCt = new CalendarTrigger
                        {
                            RecurrenceType = RecurrenceType.Daily,
                            TriggerDate = DateTime.Now,
                            Enabled = true,
                            Filters = FilterFlags.None,
                        };
                    }

                    // Gets a calendar editor for the cached trigger, which is either the
                    // reminder's own trigger or the daily default just created.
                    var calendarDriver = _getCalendarViewDriver(_cachedCt);

                    _triggerUpdateSub?.Dispose();
                    _subscribeTrigger = () => calendarDriver.Trigger.Subscribe(OnReminderTriggerUpdated);
                    _triggerUpdateSub = _subscribeTrigger();

                    SetChildView(calendarDriver.View, TriggerContainerKey);
                    break;
            }
        }

        private async Task DeleteReminder()
        {
            // Nothing is deleted unless the user confirms. View is null-checked after the await.
            var result = await View.Confirm(
                Locale.LocalizedStrings.AreYouSure,
                Locale.LocalizedStrings.AreYouSureYouWantToDeleteThisReminder,
                Locale.LocalizedStrings.Yes,
                Locale.LocalizedStrings.No);

            if (result)
            {
                try
                {
                    _reminderService.DeleteReminder(_reminder);
                    // The event records the trigger's runtime type name, or "NA" when the reminder
                    // has no trigger.
                    _reportingService.Event("Reminder Deleted", new Dictionary<string, string> { { "Trigger", _reminder.Trigger?.GetType().Name ?? "NA" } });
                    View?.Pop();
                }
                catch (Exception ex)
                {
                    _reportingService.HandledException(ex);
                    View?.OnError(Locale.LocalizedStrings.SorryButAnErrorHasOccurred);
                }
            }
        }

        private void ReminderSaving(Reminder reminder)
        {
            try
            {
                // An empty Guid Id counts as a new reminder and is reported as "Add". Any other Id
                // is reported as "Update".
                var action = reminder.Id == Guid.Empty
                           ? "Add"
                           : "Update";

                _reportingService.Event("Reminder Saved", new Dictionary<string, string>
                {
                    {"User Action", action},
                    {"TriggerType", reminder.Trigger?.GetType().Name ?? "NA"}
                });
            }
            catch (Exception ex)
            {
                _reportingService.HandledException(ex);
            }
        }

        /// <summary>
        /// Name and Message come from the view, while Id, IsScheduled and Trigger come from
        /// _reminder. EmployeeId always comes from the current user, not from the loaded reminder.
        /// </summary>
        private Reminder GetReminder(IReminderEditView v)
        {
            return new Reminder
            {
                EmployeeId = _user.EmployeeId,
                Id = _reminder.Id,
                IsScheduled = _reminder.IsScheduled,
                Name = v.Name,
                Message = v.Notes,
                Trigger = _reminder.Trigger
            };
        }
    }
}
