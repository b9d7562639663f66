/*
 * Identifies what an attachment belongs to: a clock event, a comment, a crew or a quote.
 */
namespace VelraNia.Mobile.UI.TimeTracking.Attachments.Models
{
    public enum AttachmentSourceType
    {
        ClockAttachment,
        CommentAttachment,
        CrewAttachment,
        QuoteAttachment,
    }
}
