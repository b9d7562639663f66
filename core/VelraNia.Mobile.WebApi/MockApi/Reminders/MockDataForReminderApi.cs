/*
 * Builds two reminders once, in the static constructor, and returns both as updates in every
 * reminders sync package. Each reminder has its own trigger: created one day before the class
 * first loads, active, with a two-hour delay and State NoTrigger. Because the fields are set only
 * once, the same instances and the same DateCreated values are returned for the life of the
 * process.
 */
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Models.RecommendedReminders;
using System;
using System.Collections.Generic;


namespace VelraNia.Mobile.WebApi.MockApi.Reminders
{
    internal class MockDataForReminderApi
    {
        /// <summary>
        /// These fields are assigned only in the static constructor below, which runs before
        /// GetRemindersSyncPackage first reads them.
        /// </summary>
        private static readonly BehaviorTriggerModel _behaviorTriggerModel;
        private static readonly BehaviorTriggerModel _behaviorTriggerModel2;
        private static readonly ReminderModel _reminderModel;
        private static readonly ReminderModel _reminderModel2;

        static MockDataForReminderApi()
        {
            // Delay is stored as milliseconds in a long. Two hours gives 2 × 3,600,000 =
            // 7,200,000.
            _behaviorTriggerModel = new BehaviorTriggerModel
            {
                DateCreated = DateTime.Now.AddDays(-1),
                IsActive = true,
                Delay = (long)TimeSpan.FromHours(2).TotalMilliseconds,
                State = TriggerState.NoTrigger
            };
            // A separate trigger instance, so a change to one reminder's trigger does not show up
            // in the other.
            _behaviorTriggerModel2 = new BehaviorTriggerModel
            {
                DateCreated = DateTime.Now.AddDays(-1),
                IsActive = true,
                Delay = (long)TimeSpan.FromHours(2).TotalMilliseconds,
                State = TriggerState.NoTrigger
            };
            // The reminder takes its DateCreated from the trigger it wraps, so both carry the same
            // timestamp.
            _reminderModel = new ReminderModel
            {
                DateCreated = _behaviorTriggerModel.DateCreated,
                Message = "This is UI test behaviour trigger reminder description",
                Name = "Calender Trigger Sample",
                Trigger = _behaviorTriggerModel
            };
            _reminderModel2 = new ReminderModel
            {
                DateCreated = _behaviorTriggerModel.DateCreated,
                Message = "This is UI test behaviour trigger reminder description",
                Name = "Calender Trigger Sample",
                Trigger = _behaviorTriggerModel2
            };
        }

        /// <summary>
        /// A new list and SyncDate are made on each call, but the list holds the same two reminder
        /// instances each time, so edits to those reminders persist across calls.
        /// </summary>
        internal static SyncPackage<ReminderModel> GetRemindersSyncPackage()
        {
            return new SyncPackage<ReminderModel>
            {
                SyncDate = DateTime.Now,
                Updates = new List<ReminderModel>
                {
                    _reminderModel, _reminderModel2
                }
            };
        }
    }
}
