/*
 * Converts stored reminder models into domain reminders, in one direction only. MapToEntity copies
 * the name, message and creation date and passes the model's trigger to MapTrigger, which builds a
 * BehaviorTrigger or a CalendarTrigger according to the trigger model's runtime type. EmployeeId
 * is left unset here; ReminderDefaults assigns it after each mapping. MapToModel always throws.
 */
using System;
using VelraNia.Mobile.Domain.Reminders;
using VelraNia.Mobile.Models.RecommendedReminders;
using VelraNia.Mobile.Services.Mapping;

namespace VelraNia.Mobile.Core.Reminders
{
    public class ReminderDomainMapper : IDomainMapper<Domain.Reminders.Reminder, ReminderModel>
    {
        #region Methods

        /// <summary>
        /// Throws on a null model, and MapTrigger throws on a null trigger, so every stored model
        /// must carry a trigger.
        /// </summary>
        Domain.Reminders.Reminder IDomainMapper<Domain.Reminders.Reminder, ReminderModel>.MapToEntity(ReminderModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            var trigger = MapTrigger(model.Trigger);
            var reminder = new Domain.Reminders.Reminder
            {
                Name = model.Name,
                Message = model.Message,
                Trigger = trigger,
                CreatedDate = model.DateCreated
            };
            return reminder;
        }

        ReminderModel IDomainMapper<Domain.Reminders.Reminder, ReminderModel>.MapToModel(Domain.Reminders.Reminder entity)
        {
            throw new NotSupportedException("Mapping a reminder to a model is not supported.");
        }

        private ReminderTrigger MapTrigger(ReminderTriggerModel trigger)
        {
            if (trigger == null)
            {
                throw new ArgumentNullException(nameof(trigger));
            }

            switch (trigger)
            {
                case BehaviorTriggerModel behaviorModel:

                    // Delay is read as ticks and converted to milliseconds; for example
                    // 36,000,000,000 ticks (one hour) becomes 3,600,000 ms.
                    return new BehaviorTrigger
                    {
                        BehaviorState = (int)behaviorModel.State,
                        DelayMilliseconds = (long)TimeSpan.FromTicks(behaviorModel.Delay).TotalMilliseconds,
                        Enabled = behaviorModel.IsActive
                    };

                case CalendarTriggerModel calendarModel:

                    // Stays None when no day flag is set. HasFlag(AllDays) is true only when every
                    // bit of AllDays is present, giving Daily; any other single day, such as
                    // Monday|Friday, gives Weekly.
                    var triggerType = CalendarTrigger.RecurrenceTypeNone;
                    if (calendarModel.TriggerDays.HasFlag(DayOfWeekFlags.AllDays))
                    {
                        // could be any day, setting all days.
                        triggerType = CalendarTrigger.RecurrenceTypeDaily;
                    }
                    else if (calendarModel.TriggerDays.HasFlag(DayOfWeekFlags.Saturday) ||
                        calendarModel.TriggerDays.HasFlag(DayOfWeekFlags.Sunday) ||
                        calendarModel.TriggerDays.HasFlag(DayOfWeekFlags.Monday) ||
                        calendarModel.TriggerDays.HasFlag(DayOfWeekFlags.Tuesday) ||
                        calendarModel.TriggerDays.HasFlag(DayOfWeekFlags.Wednesday) ||
                        calendarModel.TriggerDays.HasFlag(DayOfWeekFlags.Thursday) ||
                        calendarModel.TriggerDays.HasFlag(DayOfWeekFlags.Friday))
                    {
                        // trigger has specific days selected
                        triggerType = CalendarTrigger.RecurrenceTypeWeekly;
                    }

                    // The day flags are cast numerically, so both enums share the same bit layout.
                    // Delay is added to local midnight today, so a Delay of eight hours in ticks
                    // yields 08:00 today.
                    return new CalendarTrigger
                    {
                        RecurrenceType = triggerType,
                        RepeatDays = (RepeatDaysFlags)calendarModel.TriggerDays,
                        TriggerDate = DateTime.Now.Date.AddTicks(calendarModel.Delay),
                        Enabled = calendarModel.IsActive
                    };

                default:
                    // Any trigger model subclass other than the two handled cases is rejected
                    // here.
                    throw new NotSupportedException($"Trigger type {trigger.GetType()} not supported.");
            }

        }
    #endregion
}
}
