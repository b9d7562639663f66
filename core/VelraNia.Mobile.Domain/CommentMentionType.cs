/*
 * Byte-backed mention kinds that start at 1, so the default value, zero, has no name.
 */
namespace VelraNia.Mobile.Domain
{
    public enum CommentMentionType : byte
    {
        Employee = 1,
        Client = 2
    }
}
