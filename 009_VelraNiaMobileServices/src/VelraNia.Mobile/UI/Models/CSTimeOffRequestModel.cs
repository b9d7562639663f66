namespace VelraNia.Mobile.UI.Models
{
    public enum CSTimeOffRequestStatus
    {
        Pending,
        Approved,
        Declined,
        Taken
    }
}
