/*
 * Base class of all reminder triggers; Type names the subclass, and the attached converter uses it
 * to pick which subclass the JSON becomes.
 */
using Newtonsoft.Json;

namespace VelraNia.Mobile.Models.RecommendedReminders
{
	[JsonConverter(typeof(TriggerJsonConverter))]
	public abstract class ReminderTriggerModel : BaseSyncModel
	{
		public const string TriggerTypeCalendar = "calendar";
		public const string TriggerTypeBehavior = "behavior";

		public abstract string Type { get; }
		public bool IsActive { get; set; }
	}
}
