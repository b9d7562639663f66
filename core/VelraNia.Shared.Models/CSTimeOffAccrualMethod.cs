/*
 * Byte-backed accrual methods, where PayPeriod is an alias sharing ByPayPeriod's value 0.
 */
namespace VelraNia.Shared.Models
{
    public enum CSTimeOffAccrualMethod : byte
    {
        ByPayPeriod = 0,
        AtOneTime = 1,
        PayPeriod = ByPayPeriod
    }
}
