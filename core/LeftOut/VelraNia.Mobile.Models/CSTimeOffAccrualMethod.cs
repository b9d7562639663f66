/*
 * Byte-backed enum for TimeOffPolicyModel.AccrualMethod, with values 0 and 1.
 */
namespace VelraNia.Mobile.Models
{
	public enum CSTimeOffAccrualMethod : byte
	{
		ByPayPeriod = 0,
		AtOneTime = 1,
	}
}
