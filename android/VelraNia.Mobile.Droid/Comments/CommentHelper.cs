/*
 * Turns a comment's typed message parts into one styled Android text, and also flattens them into
 * a plain string. GetMessageText is the entry point for a whole comment: it hands the parts, the
 * comment id and the optional mention subject to GetMessageFromMessageParts. That method walks the
 * parts in order and appends each one to a single SpannableStringBuilder. Mentions become tinted
 * spans that can be clickable and bold, numbered items and bullets start on new lines with hanging
 * indents, and plain text goes in unstyled. A counter carried across parts keeps item numbers
 * running until real text breaks the list.
 */
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Text.Util;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Text;
using static Android.Text.Style.StyleSpan;

namespace VelraNia.Mobile.Droid.Comments
{
    public static class CommentHelper
    {
        /// <summary>
        /// Returns an empty builder when the comment has no message parts, so callers can always
        /// set the result on a view.
        /// </summary>
        public static SpannableStringBuilder GetMessageText(Context context, int employeeId, Comment comment, Subject<(int commentId, int mentionEmployeeId)> onMentionTapped, int indentSize = 40)
        {
            var message = new SpannableStringBuilder();

            if (comment.MessageParts != null)
            {
                var parts = comment.MessageParts;
                message = GetMessageFromMessageParts(context, employeeId, parts, message, comment.CommentId, onMentionTapped, indentSize);
            }

            return message;
        }

        /// <summary>
        /// Appends to and returns the builder passed in, so a caller can extend existing text.
        /// commentId defaults to -1 and is only used as the first value sent when a mention is
        /// tapped.
        /// </summary>
        public static SpannableStringBuilder GetMessageFromMessageParts(
            Context context,
            int employeeId,
            IEnumerable<CommentMessagePart> messageParts,
            SpannableStringBuilder message,
            int commentId = -1,
            Subject<(int commentId, int mentionEmployeeId)> onMentionTapped = null,
            int indentSize = 40)
        {
            if (messageParts.IsNullOrEmpty())
            {
                return message;
            }

            // Numbering for Item parts, reset to 1 by any Text part with non-whitespace content.
            // Example: Item, Item, Text "so", Item gives 1., 2., then 1. again, while a Text part
            // holding only a newline keeps the count going.
            int listNumber = 1;

            foreach (var part in messageParts)
            {
                switch (part.Type)
                {
                    case CommentMessagePartType.Mention:
                        // A trailing space is split off so the click, bold and colour spans cover
                        // only the name; the space is appended back afterwards.
                        string suffixToRemove = " ";
                        bool spaceAppended = part.DisplayText.EndsWith(suffixToRemove);
                        string mention = spaceAppended ? part.DisplayText.Substring(0, part.DisplayText.Length - suffixToRemove.Length) : part.DisplayText;

                        SpannableString mentionText = new SpannableString(mention);

                        if (onMentionTapped != null)
                        {
                            mentionText.SetSpan(new OnClickableSpan((_) => onMentionTapped.OnNext((commentId, part.Mention.Id))), 0, mentionText.Length(), SpanTypes.ExclusiveExclusive);
                        }

                        // Bold only when the mention names the employee who is viewing the
                        // comment.
                        if (part.Mention.Id == employeeId)
                        {
                            mentionText.SetSpan(new StyleSpan(TypefaceStyle.Bold), 0, mentionText.Length(), SpanTypes.ExclusiveExclusive);
                        }

                        mentionText.SetSpan(new ForegroundColorSpan(Common.Utils.GetResourceColor(context, Resource.Color.primary)), 0, mentionText.Length(), SpanTypes.ExclusiveExclusive);

                        message.Append(mentionText);

                        if (spaceAppended)
                        {
                            SpannableString suffix = new SpannableString(suffixToRemove);
                            // The space stays in the text but is drawn at zero size, so it takes
                            // no visible width after the mention.
                            suffix.SetSpan(new RelativeSizeSpan(0.0f), 0, suffix.Length(), SpanTypes.ExclusiveExclusive);

                            message.Append(suffix);
                        }

                        break;
                    case CommentMessagePartType.Item:
                        message.Append("\r\n");

                        var itemText = new SpannableString($"{listNumber}. {part.Text}");
                        // Hanging indent: with indentSize 40 and Indent 1, the first line starts
                        // 40 px in and wrapped lines start 80 px in, so wrapped text clears the
                        // number.
                        itemText.SetSpan(new LeadingMarginSpanStandard(first: (indentSize * part.Indent), rest: ((indentSize * part.Indent) + indentSize)), 0, itemText.Length(), SpanTypes.ExclusiveExclusive);
                        message.Append(itemText);

                        listNumber += 1;

                        break;
                    case CommentMessagePartType.Bullet:
                        message.Append("\r\n");

                        // The leading space separates the text from the dot that BulletSpan draws
                        // in the margin.
                        var bulletText = new SpannableString($" {part.Text}");
                        bulletText.SetSpan(new LeadingMarginSpanStandard(first: (indentSize * part.Indent), rest: ((indentSize * part.Indent) + indentSize)), 0, bulletText.Length(), SpanTypes.ExclusiveExclusive);
                        bulletText.SetSpan(new BulletSpan(), 0, bulletText.Length(), SpanTypes.ExclusiveExclusive);
                        message.Append(bulletText);

                        break;
                    case CommentMessagePartType.Text:
                        message.Append(part.Text);
                        if (!string.IsNullOrWhiteSpace(part.Text))
                        {
                            listNumber = 1;
                        }

                        break;
                    default:
                        // Any part type not handled above stops the whole build with an exception.
                        throw new NotSupportedException($"Comment type {part.Type} is not supported");
                }
            }

            return message;
        }

        /// <summary>
        /// Joins each part's DisplayText with no separator, so mentions keep whatever spacing their
        /// display text carries.
        /// </summary>
        public static string GetCommentPlainText(this IEnumerable<CommentMessagePart> parts)
        {
            StringBuilder stringBuilder = new StringBuilder();

            foreach (var part in parts)
            {
                stringBuilder.Append(part.DisplayText);
            }

            return stringBuilder.ToString();
        }
    }
}
