/*
 * Builds styled Android text for a comment from its message parts. Mentions become coloured spans
 * that can be bold and tappable, list items start on their own indented line, and plain text is
 * appended unchanged. Mention taps are pushed to a subject supplied by the caller as a pair of
 * comment id and mention id. GetCommentPlainText joins the parts' display text with no styling.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Support.Droid.Common;

namespace VelraNia.Support.Droid.Comments
{
	public static class CommentHelper
	{
		public static SpannableStringBuilder GetMessageText(Context context, int employeeId, Comment comment, Subject<(int CommentId, int MentionId)> onMentionTapped, int indentSize = 40)
		{
			var commentMessage = new SpannableStringBuilder();
			// A comment without message parts yields an empty builder.
			if (comment.MessageParts != null)
			{
				var messageParts = comment.MessageParts;
				commentMessage = GetMessageFromMessageParts(context, employeeId, messageParts, commentMessage, comment.CommentId, onMentionTapped, indentSize);
			}

			return commentMessage;
		}

		public static SpannableStringBuilder GetMessageFromMessageParts(Context context, int employeeId, IEnumerable<CommentMessagePart> messageParts, SpannableStringBuilder message, int commentId = -1, Subject<(int CommentId, int MentionId)> onMentionTapped = null, int indentSize = 40)
		{
			if (messageParts.IsNullOrEmpty())
			{
				return message;
			}

			// Numbered items count from 1 and restart after any text part that is not blank.
			var numberCounter = 1;
			foreach (var part in messageParts)
			{
				switch (part.Type)
				{
					case CommentMessagePartType.Mention:
						// based on the design we don't show a space after a word, so strip it out
						var space = " ";
						// For example, "@Ann " is shown as a styled "@Ann" followed by a separate
						// unstyled space.
						var hasTrailingSpace = part.DisplayText.EndsWith(space);

						var split = new SpannableString(hasTrailingSpace
							? part.DisplayText.Substring(0, part.DisplayText.Length - space.Length)
							: part.DisplayText);

						if (onMentionTapped != null)
						{
							// The tap is reported with the commentId given by the caller, which is
							// -1 when none was passed.
							split.SetSpan(new OnClickableSpan(_ => onMentionTapped.OnNext((commentId, part.Mention.Id))), 0, split.Length(), SpanTypes.InclusiveExclusive);
						}

						// A mention of the current employee is shown in bold.
						if (part.Mention.Id == employeeId)
						{
							split.SetSpan(new StyleSpan(TypefaceStyle.Bold), 0, split.Length(), SpanTypes.InclusiveExclusive);
						}

						split.SetSpan(new ForegroundColorSpan(Utils.GetResourceColor(context, Resource.Color.bright_blue)), 0, split.Length(), SpanTypes.InclusiveExclusive);
						message.Append(split);

						// if there was a trailing space removed above, re-add it with the formatting information removed
						if (hasTrailingSpace)
						{
							var emptySpace = new SpannableString(space);
							// A relative size of 0 gives the re-added space no width, so it
							// separates the words in the text without showing a visible gap.
							emptySpace.SetSpan(new RelativeSizeSpan(0), 0, emptySpace.Length(), SpanTypes.InclusiveExclusive);

							message.Append(emptySpace);
						}
						break;
					case CommentMessagePartType.NumberedList:
						// Each list item starts on a new line.
						message.Append("\r\n");
						var numberedListItem = new SpannableString($"{numberCounter}. {part.Text}");
						// The margin grows with the item's Indent. With indentSize 40 and Indent
						// 2, the first line starts at 80 and wrapped lines start at 120.
						numberedListItem.SetSpan(new LeadingMarginSpanStandard(indentSize * part.Indent, indentSize * part.Indent + indentSize), 0, numberedListItem.Length(), SpanTypes.InclusiveExclusive);
						message.Append(numberedListItem);
						numberCounter++;
						break;
					case CommentMessagePartType.BulletedList:
						message.Append("\r\n");
						// The leading space gives the BulletSpan a character to cover; the bullet
						// itself is drawn in the margin.
						var bulletedListItem = new SpannableString($" {part.Text}");
						bulletedListItem.SetSpan(new LeadingMarginSpanStandard(indentSize * part.Indent, indentSize * part.Indent + indentSize), 0, bulletedListItem.Length(), SpanTypes.InclusiveExclusive);
						bulletedListItem.SetSpan(new BulletSpan(), 0, bulletedListItem.Length(), SpanTypes.InclusiveExclusive);
						message.Append(bulletedListItem);
						break;
					case CommentMessagePartType.Text:
						message.Append(part.Text);
						// Text that is only whitespace, such as a line break between items, does
						// not reset the numbering.
						if (!string.IsNullOrWhiteSpace(part.Text))
						{
							numberCounter = 1;
						}

						break;
					default:
						// Any part type not handled above aborts the whole build with an
						// exception.
						throw new System.NotSupportedException($"Comment type {part.Type} is not supported");
				}
			}

			return message;
		}

		public static string GetCommentPlainText(IEnumerable<CommentMessagePart> parts)
		{
			var sb = new StringBuilder();
			foreach (var part in parts)
			{
				sb.Append(part.DisplayText);
			}

			return sb.ToString();
		}
	}
}
