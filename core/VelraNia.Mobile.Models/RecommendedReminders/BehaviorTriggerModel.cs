/*
 * A reminder trigger with a TriggerState and a delay; its Type "behavior" selects it in
 * TriggerJsonConverter.
 */
namespace VelraNia.Mobile.Models.RecommendedReminders
{
	public class BehaviorTriggerModel : ReminderTriggerModel
	{
		public TriggerState State { get; set; }

		public long Delay { get; set; }

		public override string Type => TriggerTypeBehavior;
	}
}
