// Stand-in for the Android host: Android.Graphics. Colours are real ARGB values; bitmaps keep their size and the bytes
// they were decoded from; drawing does nothing.
using System;
using System.Globalization;
using System.IO;

namespace Android.Graphics
{
	public struct Color
	{
		private int _argb;

		public Color(int argb) { _argb = argb; }
		public Color(int r, int g, int b) : this(r, g, b, 255) { }
		public Color(int r, int g, int b, int a) { _argb = ((a & 0xff) << 24) | ((r & 0xff) << 16) | ((g & 0xff) << 8) | (b & 0xff); }

		public byte A { get => (byte)(_argb >> 24); set => _argb = (_argb & 0xffffff) | (value << 24); }
		public byte R { get => (byte)(_argb >> 16); set => _argb = (int)((_argb & 0xff00ffff) | (uint)(value << 16)); }
		public byte G { get => (byte)(_argb >> 8); set => _argb = (int)((_argb & 0xffff00ff) | (uint)(value << 8)); }
		public byte B { get => (byte)_argb; set => _argb = (int)((_argb & 0xffffff00) | value); }

		public static Color Transparent => new Color(0);

		public int ToArgb() => _argb;

		public static Color ParseColor(string colorString)
		{
			// Named colours such as "red" throw here, unlike Android's ParseColor, which accepts
			// them; only "#RRGGBB" and "#AARRGGBB" pass.
			if (string.IsNullOrEmpty(colorString) || colorString[0] != '#' || (colorString.Length != 7 && colorString.Length != 9))
				throw new ArgumentException("Unknown color");
			var hex = colorString.Substring(1);
			if (hex.Length == 6)
				hex = "FF" + hex;
			return new Color(unchecked((int)uint.Parse(hex, NumberStyles.HexNumber)));
		}

		public float GetHue()
		{
			float r = R / 255f, g = G / 255f, b = B / 255f;
			var max = Math.Max(r, Math.Max(g, b));
			var min = Math.Min(r, Math.Min(g, b));
			if (max == min)
				return 0;
			float hue;
			if (max == r)
				hue = (g - b) / (max - min);
			else if (max == g)
				hue = 2 + (b - r) / (max - min);
			else
				hue = 4 + (r - g) / (max - min);
			hue *= 60;
			return hue < 0 ? hue + 360 : hue;
		}

		public static implicit operator int(Color color) => color._argb;

		public override string ToString() => "#" + ((uint)_argb).ToString("X8");
	}

	public enum TypefaceStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldItalic = 3,
	}

	public class Typeface : Java.Lang.Object
	{
		private Typeface(TypefaceStyle style) { Style = style; }

		public TypefaceStyle Style { get; }

		public static Typeface Default { get; } = new Typeface(TypefaceStyle.Normal);
		public static Typeface DefaultBold { get; } = new Typeface(TypefaceStyle.Bold);
	}

	public class Bitmap : Java.Lang.Object
	{
		internal Bitmap(int width, int height, byte[] data) { Width = width; Height = height; Data = data; }

		public int Width { get; }
		public int Height { get; }

		/// <summary>The encoded bytes the bitmap was decoded from (written back as they are by Compress).</summary>
		public byte[] Data { get; }
		public bool IsRecycled { get; private set; }

		public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height, new byte[0]);
		public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter) => new Bitmap(width, height, source.Data);
		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new Bitmap(dstWidth, dstHeight, src.Data);

		/// <summary>
		/// Format and quality are ignored and the decoded bytes are written back unchanged, where
		/// Android re-encodes the pixels.
		/// </summary>
		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			stream.Write(Data, 0, Data.Length);
			return true;
		}

		public void Recycle() => IsRecycled = true;

		public sealed class Config : Java.Lang.Object
		{
			public static Config Argb8888 { get; } = new Config();
		}

		public sealed class CompressFormat : Java.Lang.Object
		{
			public static CompressFormat Jpeg { get; } = new CompressFormat();
			public static CompressFormat Png { get; } = new CompressFormat();
		}
	}

	/// <summary>Reads the size of PNG and JPEG data from its header; the bytes are kept.</summary>
	public static class BitmapFactory
	{
		public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => DecodeByteArray(data, offset, length, null);

		public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
		{
			var bytes = new byte[length];
			Array.Copy(data, offset, bytes, 0, length);
			var (width, height) = Size(bytes);
			if (opts != null)
			{
				opts.OutWidth = width;
				opts.OutHeight = height;
				if (opts.InJustDecodeBounds)
					return null;
			}
			// Only PNG and JPEG headers are read, so other formats that Android decodes, such as
			// GIF or WebP, give null here.
			return width == 0 && height == 0 ? null : new Bitmap(width, height, bytes);
		}

		public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) => new Bitmap(1, 1, new byte[0]);

		private static (int, int) Size(byte[] b)
		{
			if (b.Length > 24 && b[0] == 0x89 && b[1] == (byte)'P')
				return ((b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19], (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23]);
			if (b.Length > 4 && b[0] == 0xFF && b[1] == 0xD8)
			{
				var i = 2;
				while (i + 9 < b.Length && b[i] == 0xFF)
				{
					var marker = b[i + 1];
					var segment = (b[i + 2] << 8) | b[i + 3];
					if (marker >= 0xC0 && marker <= 0xC3)
						return ((b[i + 7] << 8) | b[i + 8], (b[i + 5] << 8) | b[i + 6]);
					i += 2 + segment;
				}
			}
			return (0, 0);
		}

		public class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds { get; set; }
			public int OutWidth { get; set; }
			public int OutHeight { get; set; }
		}
	}

	public class Canvas : Java.Lang.Object
	{
		public Canvas() { }
		public Canvas(Bitmap bitmap) { }
	}

	public class Matrix : Java.Lang.Object
	{
		public void SetRotate(float degrees) { }
		public void SetScale(float sx, float sy) { }
		public bool PostRotate(float degrees) => true;
		public bool PostScale(float sx, float sy) => true;
	}

	public class Rect : Java.Lang.Object
	{
		public Rect() { }
		public Rect(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

		public int Left { get; set; }
		public int Top { get; set; }
		public int Right { get; set; }
		public int Bottom { get; set; }

		public void Set(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
		public void SetEmpty() => Set(0, 0, 0, 0);
	}

	public class PorterDuff : Java.Lang.Object
	{
		public enum Mode
		{
			Clear = 0,
			Src = 1,
			SrcIn = 5,
			SrcAtop = 9,
			Multiply = 13,
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		/// <summary>The drawable resource it came from, if any.</summary>
		public int ResourceId { get; set; }
		public int IntrinsicHeight => 0;
		public Rect Bounds { get; } = new Rect();
		public Color? Tint { get; private set; }

		public void SetBounds(int left, int top, int right, int bottom) => Bounds.Set(left, top, right, bottom);
		public virtual void Draw(Canvas canvas) { }
		public void SetTint(Color tintColor) => Tint = tintColor;
		public void SetTint(int tintColor) => Tint = new Color(tintColor);
		public void SetTintList(Android.Content.Res.ColorStateList tint) => Tint = tint == null ? null : new Color(tint.Colors[0]);
		public void SetColorFilter(Color color, PorterDuff.Mode mode) => Tint = color;
		public Drawable Mutate() => this;
	}

	public class ColorDrawable : Drawable
	{
		public ColorDrawable(Color color) { Color = color; }

		public Color Color { get; set; }
	}

	public class GradientDrawable : Drawable
	{
	}
}
