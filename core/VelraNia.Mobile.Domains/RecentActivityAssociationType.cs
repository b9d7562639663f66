/*
 * Byte-backed association kinds numbered 1 to 7, stored by RecentActivity as AssociationTypeCode.
 */
namespace VelraNia.Mobile.Domains
{
    public enum RecentActivityAssociationType : byte
    {
        Job = 1,
        Task = 2,
        Comment = 3,
        Customer = 4,
        Contact = 5,
        Employee = 6,
        Attachment = 7
    }
}
