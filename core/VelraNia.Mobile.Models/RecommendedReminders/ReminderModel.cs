/*
 * A named reminder with a message and one trigger, plus sync fields.
 */
namespace VelraNia.Mobile.Models.RecommendedReminders
{
	public class ReminderModel : BaseSyncModel
	{
		public string Name { get; set; }

		public string Message { get; set; }

		public ReminderTriggerModel Trigger { get; set; }
	}
}
