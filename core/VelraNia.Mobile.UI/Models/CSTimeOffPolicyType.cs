/*
 * Policy types are numbered 0 to 6; Paid aliases PTO, both 0.
 */
namespace VelraNia.Mobile.UI.Models
{
    public enum CSTimeOffPolicyType
    {
        PTO,
        Sick,
        Unpaid,
        Holiday,
        FixedPay,
        Revenue,
        Required,
        Paid = PTO
    }
}
