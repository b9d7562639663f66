/*
 * Turns a reminder web model into a domain reminder and picks the trigger type from the runtime
 * class of the model's trigger. Unlike the employee mappers, a null model or null trigger throws
 * ArgumentNullException. Any trigger class other than behavior or calendar throws
 * NotSupportedException, and the reverse mapping always throws.
 */
using System;
using VelraNia.Mobile.Domain.Reminders;
using VelraNia.Mobile.Models.RecommendedReminders;
using VelraNia.Mobile.Services.Mapping;

namespace VelraNia.Mobile.Core.Reminders {
    public class ReminderWebModelMapper : IDomainMapper<Reminder, ReminderModel> {
        Reminder IDomainMapper<Reminder, ReminderModel>.MapToEntity(ReminderModel model) {
            if (model == null) {
                throw new ArgumentNullException(nameof(model));
            }
            var trigger = MapTrigger(model.Trigger);
            return new Reminder {
                Name = model.Name,
                Message = model.Message,
                Trigger = trigger,
                CreatedDate = model.DateCreated
            };
        }
        ReminderModel IDomainMapper<Reminder, ReminderModel>.MapToModel(Reminder entity)
        {
            throw new NotSupportedException();
        }

        private ReminderTrigger MapTrigger(ReminderTriggerModel trigger) {
            if (trigger == null) {
                throw new ArgumentNullException(nameof(trigger));
            }

            // Delay is held in ticks and converted to milliseconds. For example, 15,000,000 ticks
            // is 1.5 seconds, which gives 1500, and the long cast drops any fraction of a
            // millisecond.
            if (trigger is BehaviorTriggerModel bt) {
                return new BehaviorTrigger {
                    BehaviorState = (int) bt.State,
                    DelayMilliseconds = (long) TimeSpan.FromTicks(bt.Delay).TotalMilliseconds,
                    Enabled = bt.IsActive
                };
            }

            if (trigger is CalendarTriggerModel ct) {
                int recurrenceType;
                // HasFlag is true only when every bit of AllDays is set, so the full-week check
                // must come before the single-day checks. Any one day alone gives Weekly, and no
                // day bits at all give None.
                if (ct.TriggerDays.HasFlag(DayOfWeekFlags.AllDays)) {
                    recurrenceType = (int) ReminderRecurrenceType.Daily;
                } else if (ct.TriggerDays.HasFlag(DayOfWeekFlags.Monday) ||
                           ct.TriggerDays.HasFlag(DayOfWeekFlags.Tuesday) ||
                           ct.TriggerDays.HasFlag(DayOfWeekFlags.Wednesday) ||
                           ct.TriggerDays.HasFlag(DayOfWeekFlags.Thursday) ||
                           ct.TriggerDays.HasFlag(DayOfWeekFlags.Friday) ||
                           ct.TriggerDays.HasFlag(DayOfWeekFlags.Saturday) ||
                           ct.TriggerDays.HasFlag(DayOfWeekFlags.Sunday)) {
                    recurrenceType = (int) ReminderRecurrenceType.Weekly;
                } else {
                    recurrenceType = (int) ReminderRecurrenceType.None;
                }

                // RepeatDays reuses the day bits through a numeric cast, so both flag enums need
                // the same bit layout. TriggerDate is local midnight on the mapping day plus
                // Delay, so a nine-hour Delay gives 09:00 today.
                return new CalendarTrigger {
                    RecurrenceType = recurrenceType,
                    RepeatDays = (RepeatDaysFlags)ct.TriggerDays,
                    TriggerDate = DateTime.Now.Date.AddTicks(ct.Delay),
                    Enabled = ct.IsActive
                };
            }

            throw new NotSupportedException($"Trigger type {trigger.GetType()} not supported.");
        }
    }
}
