/*
 * Splits a comment message into display parts: plain text, a mention, or an ordered or unordered
 * list item. Each setter of Text, Type and Indent reruns ComputeValues, which rebuilds DisplayText
 * and its Length in text elements.
 */
using System;
using System.Globalization;

namespace VelraNia.Mobile.Domain
{
  public class CommentMessageMention
  {
    public CommentMessageMention(string text, string name, CommentMentionType type, int id)
    {
      Text = text;
      Name = name;
      Type = type;
      Id = id;
    }

    public string Text { get; set; }
    public string Name { get; set; }
    public CommentMentionType Type { get; set; }
    public int Id { get; set; }
  }

  public class CommentMessagePart
  {
    private string _text = string.Empty;
    private CommentMessagePartType _type = CommentMessagePartType.TEXT;
    private int _indent = 0;

    public string Text {
      get
      {
        return _text;
      }
      set
      {
        _text = value;
        ComputeValues();
      }
    }

    public CommentMessagePartType Type {
      get
      {
        return _type;
      }
      set
      {
        _type = value;
        ComputeValues();
      }
    }

    /// <summary>
    /// Setting Mention alone does not recompute DisplayText, so a mention part needs Mention set
    /// before Type or Text is assigned.
    /// </summary>
    public CommentMessageMention? Mention { get; set; }

    public int Indent {
      get
      {
        return _indent;
      }
      set
      {
        _indent = value;
        ComputeValues();
      }
    }

    public string DisplayText { get; private set; } = string.Empty;

    public int Length { get; private set; }

    public CommentMessagePart(string text, CommentMessagePartType type, CommentMessageMention? mention = null, int indent = 0)
    {
      Mention = mention;
      _type = type;
      _indent = indent;
      // Assigned last, through the setter, so that ComputeValues runs once with type, indent and
      // mention already in place.
      Text = text;
    }

    private void ComputeValues()
    {
      switch(Type)
      {
        case CommentMessagePartType.MENTION:
          // Produces "@Name " with a trailing space; a null Mention throws NullReferenceException
          // here.
          DisplayText = $"@{Mention!.Name} ";
          break;
        case CommentMessagePartType.ORDERED_LIST:
          // Every item is numbered "1.". Indent 2 and text "Buy" give a line break, four spaces
          // and "1. Buy"; a negative indent throws.
          DisplayText = $"\r\n{new string(' ', Indent * 2)}1. {Text}";
          break;
        case CommentMessagePartType.UNORDERED_LIST:
          DisplayText = $"\r\n{new string(' ', Indent * 2)}- {Text}";
          break;
        case CommentMessagePartType.TEXT:
        default:
          DisplayText = Text;
          break;
      }

      // Counts text elements rather than chars, so "hi " followed by one emoji stored as a
      // surrogate pair has Length 4 but a string length of 5.
      Length = new StringInfo(DisplayText).LengthInTextElements;
    }
  }
}
