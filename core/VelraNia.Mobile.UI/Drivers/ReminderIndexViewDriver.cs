/*
 * Drives the reminder list for the current user's employee id. Each time the view appears, it
 * re-subscribes to four view events and loads the reminders sorted by creation date. All
 * subscriptions are dropped when the view disappears. Tapping a reminder opens the edit screen
 * with that reminder, while add opens it with no argument. Toggling a reminder updates it through
 * the service and sends the result back to the list. Reset asks for confirmation, rebuilds the
 * default reminders, then reloads the list.
 */
using System;
using System.Collections.Generic;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Domain.Reminders;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Services.Reminders;
using VelraNia.Mobile.UI.Dialogs;
using VelraNia.Mobile.UI.Navigation;
using VelraNia.Mobile.Views;
using VelraNia.Locale;
using System.Linq;

namespace VelraNia.Mobile.UI.Drivers
{
    public class ReminderIndexViewDriver : ViewDriver<IReminderIndexView>
    {
        private readonly IReminderService _reminderService;
        private readonly IReminderDefaults _reminderDefaults;
        private readonly User _currentUser;
        /// <summary>
        /// Navigation is resolved through this factory at each use rather than once in the
        /// constructor.
        /// </summary>
        private readonly Func<IAppNavigationService> _getNavigation;
        private readonly IReportingService _reportingService;

        private IDisposable _reminderTapped;
        private IDisposable _addTapped;
        private IDisposable _toggled;
        private IDisposable _defautsTapped;

        public ReminderIndexViewDriver(IReminderIndexView view,
                                       IReminderService reminderService,
                                       IReminderDefaults reminderDefaults,
                                       User currentUser,
                                       Func<IAppNavigationService> getNav,
                                       IReportingService reporting)
        {
            _reminderService = reminderService;
            _reminderDefaults = reminderDefaults;
            _currentUser = currentUser;
            _getNavigation = getNav;
            _reportingService = reporting;

            SetView(view);
        }

        protected override void OnViewAppeared(IReminderIndexView view)
        {
            // Each handler is disposed before it is re-subscribed, so repeated appears do not
            // stack handlers.
            _reminderTapped?.Dispose();
            _reminderTapped = View.ReminderTapped.Subscribe(OnReminderTapped);

            _addTapped?.Dispose();
            _addTapped = View.AddTapped.Subscribe(OnAddTapped);

            _toggled?.Dispose();
            _toggled = View.ReminderToggled.Subscribe(OnReminderEnabledToggled);

            _defautsTapped?.Dispose();
            _defautsTapped = View.ResetToDefaultsTapped.Subscribe(OnResetToDefaultsTapped);
            
            try
            {
                // OrderBy is deferred, so the sort runs when the view enumerates the sequence. A
                // failed load is reported and shown, but the subscriptions above stay active.
                var rems = _reminderService
                          .GetEmployeeReminders(_currentUser.EmployeeId)
                          .OrderBy(r => r.CreatedDate);

                view.OnRemindersLoaded(rems);
            }
            catch (Exception ex)
            {
                _reportingService.HandledException(ex);
                view.OnError(LocalizedStrings.SorryButAnErrorHasOccurred);
            }
        }

        protected override void OnViewDisappeared(IReminderIndexView view)
        {
            ClearSubscriptions();
        }

        private void ClearSubscriptions()
        {
            _addTapped?.Dispose();
            _addTapped = null;

            _reminderTapped?.Dispose();
            _reminderTapped = null;

            _toggled?.Dispose();
            _toggled = null;

            _defautsTapped?.Dispose();
            _defautsTapped = null;
        }

        private void OnReminderTapped(Reminder reminder)
        {
            // Passing the tapped reminder opens the edit screen for that reminder. OnAddTapped
            // pushes the same view without an argument.
            _getNavigation().Push<IReminderEditView, Reminder>(reminder);
        }

        private void OnAddTapped(object sender)
        {
            _getNavigation().Push<IReminderEditView>();
            _reportingService.Event("Add Reminder Tapped");
        }

        private void OnReminderEnabledToggled((Guid id, bool enabled) reminder)
        {
            try
            {
                // The service returns the updated reminder, which the view receives to refresh
                // that entry. A failure shows a different message string from the load error.
                var updated = _reminderService.SetReminderEnabled(reminder.id, reminder.enabled);

                _reportingService.Event("Reminder Toggled", new Dictionary<string, string>
                    {
                        {"Enabled", reminder.enabled.ToString()},
                    });

                View.OnReminderChanged(updated);
            }
            catch (Exception ex)
            {
                _reportingService.HandledException(ex);
                View.OnError(LocalizedStrings.SorryAnErrorOccurred);
            }
        }

        private void OnResetToDefaultsTapped(object sender)
        {
            var confirm = new ConfirmDialog(
                LocalizedStrings.ResetToDefaults,
                LocalizedStrings.UsingThisOptionWillRemoveAllExistingRemindersAndReplaceThemWithTheDefaultReminders,
                LocalizedStrings.YesReset,
                LocalizedStrings.NoCancel
            );

            // The callback receives either an exception or the user's choice. An exception is
            // reported without any message to the user.
            View.ConfirmResetToDefaults(confirm, (confirmed, ex) =>
            {
                if (ex != null)
                {
                    _reportingService.HandledException(ex);
                    return;
                }

                if (confirmed)
                {
                    try
                    {
                        // Only InvalidOperationException is caught here, and other exceptions
                        // leave the callback. Unlike the appear path, this reload passes the
                        // reminders to the view without ordering them by CreatedDate.
                        _reminderDefaults.EstablishDefaultsForEmployee(_currentUser.EmployeeId);

                        var rems = _reminderService.GetEmployeeReminders(_currentUser.EmployeeId);
                        View.OnRemindersLoaded(rems);
                    }
                    catch (InvalidOperationException)
                    {
                        View.OnError(LocalizedStrings.UnableToLocateDefaultSettings);
                    }
                }
            });
        }
    }
}
