/*
 * Four distinct message part kinds, numbered 1 to 4. Every other name is an alias; for example,
 * Bullet, BulletedList and UNORDERED_LIST all equal 4.
 */
namespace VelraNia.Mobile.Domain
{
    public enum CommentMessagePartType
    {
        TEXT = 1,
        MENTION = 2,
        ORDERED_LIST = 3,
        UNORDERED_LIST = 4,
        PlainText = TEXT,
        Text = TEXT,
        Mention = MENTION,
        OrderedTextBullet = ORDERED_LIST,
        UnorderedTextBullet = UNORDERED_LIST,
        NumberedList = ORDERED_LIST,
        BulletedList = UNORDERED_LIST,
        Item = ORDERED_LIST,
        Bullet = UNORDERED_LIST
    }
}
