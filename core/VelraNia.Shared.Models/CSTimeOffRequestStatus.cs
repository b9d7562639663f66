/*
 * Byte-backed states of a time-off request, numbered 0 through 3.
 */
namespace VelraNia.Shared.Models
{
    public enum CSTimeOffRequestStatus : byte
    {
        Pending = 0,
        Approved = 1,
        Declined = 2,
        Taken = 3
    }
}
