/*
 * A reminder trigger on chosen weekdays with a delay; its Type "calendar" selects it in
 * TriggerJsonConverter.
 */
namespace VelraNia.Mobile.Models.RecommendedReminders
{
	public class CalendarTriggerModel : ReminderTriggerModel
	{
		public DayOfWeekFlags TriggerDays { get; set; }

		public long Delay { get; set; }

		public override string Type => TriggerTypeCalendar;
	}
}
