/*
 * Byte-backed kinds of time-off policy, held in TimeOffPolicyModel.Type and numbered 0 to 3.
 */
namespace VelraNia.Mobile.Models
{
	public enum CSTimeOffPolicyType : byte
	{
		PTO = 0,
		Sick = 1,
		Unpaid = 2,
		Holiday = 3,
	}
}
