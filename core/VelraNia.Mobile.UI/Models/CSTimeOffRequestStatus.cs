/*
 * Five statuses, 0 to 4; Requested aliases Pending and Upcoming aliases Approved.
 */
namespace VelraNia.Mobile.UI.Models
{
    public enum CSTimeOffRequestStatus
    {
        Pending,
        Approved,
        Declined,
        Taken,
        Part_Approved,
        Requested = Pending,
        Upcoming = Approved
    }
}
