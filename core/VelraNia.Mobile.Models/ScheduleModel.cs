/*
 * A ScheduleEventModel assigned to one employee, adding that employee's display name and color and
 * an optional recurrence; DoesRepeat is true only when Recurrence is set.
 */
namespace VelraNia.Mobile.Models
{
	public class ScheduleModel : ScheduleEventModel
	{
		public int? ScheduleEventRecurrenceId { get; set; }

		public int EmployeeId { get; set; }

		public string EmployeeName { get; set; }

		public string EmployeeColor { get; set; }

		public bool DoesRepeat
		{
			get { return Recurrence != null; }
		}

		public EventRecurrence Recurrence { get; set; }
	}
}
