// Stand-in for the Android host: Android.Text and Android.Util. Spannable strings keep their text and spans; text
// watchers and input filters are the interfaces TextView calls; the display is 1080x1920 at density 1.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Widget;

namespace Android.Text
{
	public interface ISpannable : Java.Lang.ICharSequence
	{
	}

	public interface IEditable : ISpannable
	{
		void Clear();
	}

	/// <summary>The text layout of a TextView: one line per line of text.</summary>
	public class Layout : Java.Lang.Object
	{
		private readonly Android.Widget.TextView _view;

		internal Layout(Android.Widget.TextView view) { _view = view; }

		public int GetLineVisibleEnd(int line) => GetLineEnd(Math.Min(line, Math.Max(0, _view.LineCount - 1)));
		public int GetLineEnd(int line) => string.Join("\n", _view.Text.Split('\n').Take(line + 1)).Length;
	}

	public interface ITextWatcher
	{
		void AfterTextChanged(IEditable s);
		void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after);
		void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count);
	}

	public interface IInputFilter
	{
	}

	/// <summary>Text longer than Max is cut by TextView.</summary>
	public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
	{
		public InputFilterLengthFilter(int max) { Max = max; }

		public int Max { get; }
	}

	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(IEnumerable<char> text, int start, int beforeCount, int afterCount)
		{
			Text = text;
			Start = start;
			BeforeCount = beforeCount;
			AfterCount = afterCount;
		}

		public IEnumerable<char> Text { get; }
		public int Start { get; }
		public int BeforeCount { get; }
		public int AfterCount { get; }
	}

	public class AfterTextChangedEventArgs : EventArgs
	{
		public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }

		public IEditable Editable { get; }
	}

	[Flags]
	public enum InputTypes
	{
		Null = 0,
		ClassText = 1,
		ClassNumber = 2,
		ClassPhone = 3,
		TextFlagCapSentences = 0x4000,
		TextFlagMultiLine = 0x20000,
		TextVariationPassword = 0x80,
		NumberFlagDecimal = 0x2000,
	}

	[Flags]
	public enum SpanTypes
	{
		InclusiveExclusive = 17,
		InclusiveInclusive = 18,
		ExclusiveExclusive = 33,
		ExclusiveInclusive = 34,
	}

	/// <summary>A string with the spans (style, colour, link ...) set on ranges of it.</summary>
	public class SpannableString : Java.Lang.Object, ISpannable
	{
		private readonly List<(Java.Lang.Object What, int Start, int End, SpanTypes Flags)> _spans = new List<(Java.Lang.Object, int, int, SpanTypes)>();

		public SpannableString(string source) { Value = source ?? string.Empty; }
		public SpannableString(Java.Lang.ICharSequence source) { Value = source?.ToString() ?? string.Empty; }

		protected string Value { get; set; }
		public IReadOnlyList<(Java.Lang.Object What, int Start, int End, SpanTypes Flags)> Spans => _spans;

		/// <summary>
		/// Setting the same span object again adds a second entry here, where Android moves the
		/// existing span to the new range.
		/// </summary>
		public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) => _spans.Add((what, start, end, flags));
		public int Length() => Value.Length;
		public char CharAt(int index) => Value[index];
		public override string ToString() => Value;
		public IEnumerator<char> GetEnumerator() => Value.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		protected void AddSpans(SpannableString other, int offset)
		{
			foreach (var span in other._spans)
				_spans.Add((span.What, span.Start + offset, span.End + offset, span.Flags));
		}
	}

	public class SpannableStringBuilder : SpannableString, IEditable
	{
		public SpannableStringBuilder() : base(string.Empty) { }
		public SpannableStringBuilder(string text) : base(text) { }
		public SpannableStringBuilder(Java.Lang.ICharSequence text) : base(text) { }

		public SpannableStringBuilder Append(Java.Lang.ICharSequence text)
		{
			var offset = Value.Length;
			Value += text?.ToString();
			if (text is SpannableString spanned)
				AddSpans(spanned, offset);
			return this;
		}

		public SpannableStringBuilder Append(string text)
		{
			Value += text;
			return this;
		}

		public void Clear() => Value = string.Empty;
	}
}

namespace Android.Text.Method
{
	public interface IMovementMethod
	{
	}

	public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
	{
		public static LinkMovementMethod Instance { get; } = new LinkMovementMethod();
	}
}

namespace Android.Text.Style
{
	public class StyleSpan : Java.Lang.Object
	{
		public StyleSpan(Android.Graphics.TypefaceStyle style) { Style = style; }

		public Android.Graphics.TypefaceStyle Style { get; }
	}

	public class ForegroundColorSpan : Java.Lang.Object
	{
		public ForegroundColorSpan(Android.Graphics.Color color) { ForegroundColor = color; }

		public Android.Graphics.Color ForegroundColor { get; }
	}

	public class AbsoluteSizeSpan : Java.Lang.Object
	{
		public AbsoluteSizeSpan(int size) { Size = size; }

		public int Size { get; }
	}

	public class RelativeSizeSpan : Java.Lang.Object
	{
		public RelativeSizeSpan(float proportion) { SizeChange = proportion; }

		public float SizeChange { get; }
	}

	public class BulletSpan : Java.Lang.Object
	{
		public BulletSpan() { }
	}

	public class LeadingMarginSpanStandard : Java.Lang.Object
	{
		public LeadingMarginSpanStandard(int every) { First = Rest = every; }
		public LeadingMarginSpanStandard(int first, int rest) { First = first; Rest = rest; }

		public int First { get; }
		public int Rest { get; }
	}

	public class URLSpan : Java.Lang.Object
	{
		public URLSpan(string url) { URL = url; }

		public string URL { get; }
	}

	public abstract class ClickableSpan : Java.Lang.Object
	{
		public abstract void OnClick(View widget);
	}

	public abstract class MetricAffectingSpan : Java.Lang.Object
	{
		public abstract void UpdateDrawState(TextPaint tp);
		public abstract void UpdateMeasureState(TextPaint tp);
	}
}

namespace Android.Text
{
	public class TextPaint : Java.Lang.Object
	{
		public Android.Graphics.Typeface Typeface { get; private set; }

		public Android.Graphics.Typeface SetTypeface(Android.Graphics.Typeface typeface) => Typeface = typeface;
	}
}

namespace Android.Text.Util
{
	[Flags]
	public enum MatchOptions
	{
		WebUrls = 1,
		EmailAddresses = 2,
		PhoneNumbers = 4,
		MapAddresses = 8,
		All = 15,
	}

	/// <summary>Links are not drawn; the text stays as it is.</summary>
	public static class Linkify
	{
		public static bool AddLinks(TextView text, MatchOptions mask)
		{
			text.AutoLinkMask = mask;
			return true;
		}

		/// <summary>
		/// No link spans are added and the result is always true, where Android's Linkify adds URL
		/// spans and reports whether it found any.
		/// </summary>
		public static bool AddLinks(Android.Text.ISpannable text, MatchOptions mask) => true;
	}
}

namespace Android.Util
{
	public enum ComplexUnitType
	{
		Px = 0,
		Dip = 1,
		Sp = 2,
	}

	public class DisplayMetrics : Java.Lang.Object
	{
		public float Density { get; set; } = 1;
		public int DensityDpi { get; set; } = 160;
		public int WidthPixels { get; set; } = 1080;
		public int HeightPixels { get; set; } = 1920;
	}

	/// <summary>The attributes of an element of a layout file.</summary>
	public interface IAttributeSet
	{
		int AttributeCount { get; }
		string GetAttributeName(int index);
		string GetAttributeValue(int index);
		string GetAttributeValue(string namespaceUri, string name);
	}
}
