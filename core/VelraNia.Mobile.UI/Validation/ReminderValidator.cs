/*
 * Validates a reminder by first requiring a non-blank name, then delegating to the validator for
 * its trigger's concrete type. The first failure found is returned, so at most one error comes
 * back.
 */
using VelraNia.Mobile.Domain.Reminders;

namespace VelraNia.Mobile.UI.Validation
{
    public class ReminderValidator : IValidator<Reminder>
    {
        private IValidator<BehaviorTrigger> _bTriggerValidator;
        private IValidator<CalendarTrigger> _cTriggerValidator;

        public ReminderValidator(
            IValidator<BehaviorTrigger> bTriggerValidator,
            IValidator<CalendarTrigger> cTriggerValidator
        )
        {
            _bTriggerValidator = bTriggerValidator;
            _cTriggerValidator = cTriggerValidator;
        }

        ValidationResult IValidator<Reminder>.Validate(Reminder data)
        {
            if (string.IsNullOrWhiteSpace(data.Name))
            {
                // Whitespace-only names such as "  " fail here too.
                return ValidationResult.CreateForError("Please provide a name for the reminder.", nameof(data.Name));
            }

            return GetTriggerValidationResults(data);
        }

        private ValidationResult GetTriggerValidationResults(Reminder reminder)
        {
            if (reminder.Trigger == null)
            {
                return ValidationResult.CreateForError("Trigger must be set for the reminder.", nameof(reminder.Trigger));
            }

            // Matches a behavior trigger before a calendar trigger; any other trigger type gets
            // the invalid type error.
            return reminder.Trigger switch
            {
                BehaviorTrigger bTrigger =>
                    _bTriggerValidator.Validate(bTrigger),
                CalendarTrigger cTrigger =>
                    _cTriggerValidator.Validate(cTrigger),
                _ => ValidationResult.CreateForError("Invalid trigger type", nameof(reminder.Trigger))
            };
        }
    }
}
