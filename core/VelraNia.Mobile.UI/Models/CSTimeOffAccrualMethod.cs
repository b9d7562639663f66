/*
 * Two accrual methods: ByPayPeriod is 0 and AtOneTime is 1.
 */
namespace VelraNia.Mobile.UI.Models
{
    public enum CSTimeOffAccrualMethod
    {
        ByPayPeriod,
        AtOneTime
    }
}
