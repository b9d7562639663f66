namespace VelraNia.Mobile.Domain
{
    public enum CommentMentionType : byte
    {
        EMPLOYEE = 1,
        CUSTOMER = 2
    }
}
