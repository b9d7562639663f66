/*
 * Declares setting up default reminders for an employee, either from the implementation itself or
 * from a supplied collection of reminder models.
 */
using VelraNia.Mobile.Models.RecommendedReminders;
using System.Collections.Generic;

namespace VelraNia.Mobile.Services.Reminders
{
    public interface IReminderDefaults
    {
        void EstablishDefaultsForEmployee(int employeeId);
        void SetDefaults(int employeeId, IEnumerable<ReminderModel> defaults);
    }
}
