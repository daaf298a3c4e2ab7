// Stand-in for android.graphics (Mono.Android binding): colours, points/rectangles, matrices and paths as plain
// values (the maths is real); Canvas and Paint keep their state but draw nothing (no renderer); Drawables hold
// their source (colour, bitmap, resource id) and level.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Android.Graphics
{
	public struct Color
	{
		readonly int m_argb;

		public Color(int argb) { m_argb = argb; }
		public Color(int r, int g, int b) : this(255, r, g, b) { }
		public Color(int a, int r, int g, int b) { m_argb = (a & 255) << 24 | (r & 255) << 16 | (g & 255) << 8 | (b & 255); }

		public byte A => (byte)(m_argb >> 24);
		public byte R => (byte)(m_argb >> 16);
		public byte G => (byte)(m_argb >> 8);
		public byte B => (byte)m_argb;
		public int ToArgb() => m_argb;

		public static Color Argb(int a, int r, int g, int b) => new Color(a, r, g, b);
		public static Color Rgb(int r, int g, int b) => new Color(r, g, b);
		public static int GetAlphaComponent(int color) => (color >> 24) & 255;
		public static int GetRedComponent(int color) => (color >> 16) & 255;
		public static int GetGreenComponent(int color) => (color >> 8) & 255;
		public static int GetBlueComponent(int color) => color & 255;

		public static Color ParseColor(string colorString)
		{
			var hex = colorString.TrimStart('#');
			// Only hexadecimal is read, with or without '#'; a colour name such as "red", which
			// Android's parseColor accepts, throws FormatException here.
			var value = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			if (hex.Length == 6)
				value |= 0xFF000000;
			return new Color(unchecked((int)value));
		}

		public static implicit operator int(Color color) => color.m_argb;

		public static Color Transparent => new Color(0);
		public static Color Black => new Color(unchecked((int)0xFF000000));
		public static Color White => new Color(unchecked((int)0xFFFFFFFF));
		public static Color Gray => new Color(unchecked((int)0xFF888888));
		public static Color DarkGray => new Color(unchecked((int)0xFF444444));
		public static Color LightGray => new Color(unchecked((int)0xFFCCCCCC));
		public static Color Red => new Color(unchecked((int)0xFFFF0000));
		public static Color Green => new Color(unchecked((int)0xFF00FF00));
		public static Color Blue => new Color(unchecked((int)0xFF0000FF));
		public static Color Yellow => new Color(unchecked((int)0xFFFFFF00));

		public override string ToString() => "#" + m_argb.ToString("X8");
	}

	public class Point : Java.Lang.Object
	{
		public Point() { }
		public Point(int x, int y) { X = x; Y = y; }
		public int X { get; set; }
		public int Y { get; set; }
		public void Set(int x, int y) { X = x; Y = y; }
	}

	public class PointF : Java.Lang.Object
	{
		public PointF() { }
		public PointF(float x, float y) { X = x; Y = y; }
		public float X { get; set; }
		public float Y { get; set; }
		public void Set(float x, float y) { X = x; Y = y; }
		public float Length() => (float)Math.Sqrt(X * X + Y * Y);
	}

	public class Rect : Java.Lang.Object
	{
		public Rect() { }
		public Rect(int left, int top, int right, int bottom) { Set(left, top, right, bottom); }
		public Rect(Rect r) { Set(r.Left, r.Top, r.Right, r.Bottom); }

		public int Left { get; set; }
		public int Top { get; set; }
		public int Right { get; set; }
		public int Bottom { get; set; }
		public int Width() => Right - Left;
		public int Height() => Bottom - Top;
		public int CenterX() => (Left + Right) / 2;
		public int CenterY() => (Top + Bottom) / 2;
		public bool IsEmpty => Left >= Right || Top >= Bottom;
		public void Set(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
		public void Set(Rect src) => Set(src.Left, src.Top, src.Right, src.Bottom);
		public bool Contains(int x, int y) => Left < Right && Top < Bottom && x >= Left && x < Right && y >= Top && y < Bottom;
		public void Offset(int dx, int dy) { Left += dx; Right += dx; Top += dy; Bottom += dy; }
		public void OffsetTo(int x, int y) => Offset(x - Left, y - Top);
		public void Inset(int dx, int dy) { Left += dx; Top += dy; Right -= dx; Bottom -= dy; }
		public bool Intersect(Rect r)
		{
			if (Left < r.Right && r.Left < Right && Top < r.Bottom && r.Top < Bottom)
			{
				Set(Math.Max(Left, r.Left), Math.Max(Top, r.Top), Math.Min(Right, r.Right), Math.Min(Bottom, r.Bottom));
				return true;
			}
			return false;
		}
		public override string ToString() => $"Rect({Left}, {Top} - {Right}, {Bottom})";
	}

	public class RectF : Java.Lang.Object
	{
		public RectF() { }
		public RectF(float left, float top, float right, float bottom) { Set(left, top, right, bottom); }
		public RectF(RectF r) { Set(r.Left, r.Top, r.Right, r.Bottom); }
		public RectF(Rect r) { Set(r.Left, r.Top, r.Right, r.Bottom); }

		public float Left { get; set; }
		public float Top { get; set; }
		public float Right { get; set; }
		public float Bottom { get; set; }
		public float Width() => Right - Left;
		public float Height() => Bottom - Top;
		public float CenterX() => (Left + Right) / 2;
		public float CenterY() => (Top + Bottom) / 2;
		public bool IsEmpty => Left >= Right || Top >= Bottom;
		public void Set(float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
		public void Set(RectF src) => Set(src.Left, src.Top, src.Right, src.Bottom);
		public bool Contains(float x, float y) => Left < Right && Top < Bottom && x >= Left && x < Right && y >= Top && y < Bottom;
		/// <summary>
		/// An empty rectangle here can still contain another; Android's RectF.contains returns
		/// false whenever this rectangle is empty.
		/// </summary>
		public bool Contains(RectF r) => Left <= r.Left && Top <= r.Top && Right >= r.Right && Bottom >= r.Bottom;
		public void Offset(float dx, float dy) { Left += dx; Right += dx; Top += dy; Bottom += dy; }
		public void OffsetTo(float x, float y) => Offset(x - Left, y - Top);
		public void Inset(float dx, float dy) { Left += dx; Top += dy; Right -= dx; Bottom -= dy; }
		public bool Intersects(float left, float top, float right, float bottom) => Left < right && left < Right && Top < bottom && top < Bottom;
		public bool Intersect(RectF r)
		{
			if (!Intersects(r.Left, r.Top, r.Right, r.Bottom))
				return false;
			Set(Math.Max(Left, r.Left), Math.Max(Top, r.Top), Math.Min(Right, r.Right), Math.Min(Bottom, r.Bottom));
			return true;
		}
		public void Round(Rect dst) => dst.Set((int)Math.Round(Left), (int)Math.Round(Top), (int)Math.Round(Right), (int)Math.Round(Bottom));
		public override string ToString() => $"RectF({Left}, {Top}, {Right}, {Bottom})";
	}

	/// <summary>A 3x3 affine matrix [a b c; d e f; 0 0 1] applied as x' = a*x + b*y + c, y' = d*x + e*y + f.</summary>
	public class Matrix : Java.Lang.Object
	{
		public const int MscaleX = 0, MskewX = 1, MtransX = 2, MskewY = 3, MscaleY = 4, MtransY = 5, Mpersp0 = 6, Mpersp1 = 7, Mpersp2 = 8;

		float[] m_v = { 1, 0, 0, 0, 1, 0, 0, 0, 1 };

		public Matrix() { }
		public Matrix(Matrix src) { Set(src); }

		public bool IsIdentity => m_v[0] == 1 && m_v[1] == 0 && m_v[2] == 0 && m_v[3] == 0 && m_v[4] == 1 && m_v[5] == 0;
		public void Reset() => m_v = new float[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
		public void Set(Matrix src) => m_v = src == null ? new float[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 } : (float[])src.m_v.Clone();
		public void GetValues(float[] values) => Array.Copy(m_v, values, 9);
		public void SetValues(float[] values) => Array.Copy(values, m_v, 9);

		static float[] Multiply(float[] a, float[] b)
		{
			var r = new float[9];
			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 3; j++)
					r[i * 3 + j] = a[i * 3] * b[j] + a[i * 3 + 1] * b[3 + j] + a[i * 3 + 2] * b[6 + j];
			return r;
		}

		static float[] Scale(float sx, float sy, float px, float py) => new[] { sx, 0, px - sx * px, 0, sy, py - sy * py, 0, 0, 1 };
		static float[] Translate(float dx, float dy) => new[] { 1, 0, dx, 0, 1, dy, 0, 0, 1f };

		public void SetScale(float sx, float sy) => m_v = Scale(sx, sy, 0, 0);
		public void SetScale(float sx, float sy, float px, float py) => m_v = Scale(sx, sy, px, py);
		public void SetTranslate(float dx, float dy) => m_v = Translate(dx, dy);
		public bool PostScale(float sx, float sy) { m_v = Multiply(Scale(sx, sy, 0, 0), m_v); return true; }
		public bool PostScale(float sx, float sy, float px, float py) { m_v = Multiply(Scale(sx, sy, px, py), m_v); return true; }
		public bool PostTranslate(float dx, float dy) { m_v = Multiply(Translate(dx, dy), m_v); return true; }
		public bool PreScale(float sx, float sy) { m_v = Multiply(m_v, Scale(sx, sy, 0, 0)); return true; }
		public bool PreTranslate(float dx, float dy) { m_v = Multiply(m_v, Translate(dx, dy)); return true; }
		public bool PostConcat(Matrix other) { m_v = Multiply(other.m_v, m_v); return true; }

		static float[] Rotate(float degrees, float px, float py)
		{
			double r = degrees * Math.PI / 180;
			float c = (float)Math.Cos(r), s = (float)Math.Sin(r);
			return new[] { c, -s, px - c * px + s * py, s, c, py - s * px - c * py, 0, 0, 1f };
		}

		public bool PostRotate(float degrees) { m_v = Multiply(Rotate(degrees, 0, 0), m_v); return true; }
		public bool PostRotate(float degrees, float px, float py) { m_v = Multiply(Rotate(degrees, px, py), m_v); return true; }
		public void SetRotate(float degrees, float px, float py) => m_v = Rotate(degrees, px, py);

		public enum ScaleToFit { Fill = 0, Start = 1, Center = 2, End = 3 }

		/// <summary>Maps src onto dst: Fill stretches; the others keep the aspect ratio, aligned to start, centre or end.</summary>
		public bool SetRectToRect(RectF src, RectF dst, ScaleToFit stf)
		{
			if (src.IsEmpty)
			{
				Reset();
				return false;
			}
			float sx = dst.Width() / src.Width(), sy = dst.Height() / src.Height();
			float tx = dst.Left - src.Left * sx, ty = dst.Top - src.Top * sy;
			if (stf != ScaleToFit.Fill)
			{
				float scale = Math.Min(sx, sy);
				float diffX = dst.Width() - src.Width() * scale, diffY = dst.Height() - src.Height() * scale;
				float factor = stf == ScaleToFit.Center ? 0.5f : stf == ScaleToFit.End ? 1f : 0f;
				sx = sy = scale;
				tx = dst.Left - src.Left * scale + diffX * factor;
				ty = dst.Top - src.Top * scale + diffY * factor;
			}
			m_v = new[] { sx, 0, tx, 0, sy, ty, 0, 0, 1f };
			return true;
		}
		public bool PreConcat(Matrix other) { m_v = Multiply(m_v, other.m_v); return true; }

		public bool Invert(Matrix inverse)
		{
			float det = m_v[0] * m_v[4] - m_v[1] * m_v[3];
			if (det == 0)
				return false;
			float a = m_v[4] / det, b = -m_v[1] / det, d = -m_v[3] / det, e = m_v[0] / det;
			inverse.m_v = new[] { a, b, -(a * m_v[2] + b * m_v[5]), d, e, -(d * m_v[2] + e * m_v[5]), 0, 0, 1 };
			return true;
		}

		public void MapPoints(float[] pts)
		{
			for (int i = 0; i + 1 < pts.Length; i += 2)
			{
				float x = pts[i], y = pts[i + 1];
				pts[i] = m_v[0] * x + m_v[1] * y + m_v[2];
				pts[i + 1] = m_v[3] * x + m_v[4] * y + m_v[5];
			}
		}

		/// <summary>
		/// Only two opposite corners are mapped and true is always returned; Android maps all four
		/// corners and returns whether the result is still an axis-aligned rectangle.
		/// </summary>
		public bool MapRect(RectF rect)
		{
			var pts = new[] { rect.Left, rect.Top, rect.Right, rect.Bottom };
			MapPoints(pts);
			rect.Set(Math.Min(pts[0], pts[2]), Math.Min(pts[1], pts[3]), Math.Max(pts[0], pts[2]), Math.Max(pts[1], pts[3]));
			return true;
		}

		public bool MapRect(RectF dst, RectF src) { dst.Set(src); return MapRect(dst); }

	}

	public class Path : Java.Lang.Object
	{
		readonly List<PointF> m_points = new List<PointF>();

		public enum Direction { Cw = 0, Ccw = 1 }

		public bool IsEmpty => m_points.Count == 0;
		public void Reset() => m_points.Clear();
		public void Rewind() => m_points.Clear();
		public void MoveTo(float x, float y) => m_points.Add(new PointF(x, y));
		public void LineTo(float x, float y) => m_points.Add(new PointF(x, y));
		public void RLineTo(float dx, float dy) { var last = m_points.Count > 0 ? m_points[^1] : new PointF(); m_points.Add(new PointF(last.X + dx, last.Y + dy)); }
		/// <summary>
		/// Control points of quadratic and cubic segments are dropped, so ComputeBounds can be
		/// smaller than Android's, which includes them.
		/// </summary>
		public void QuadTo(float x1, float y1, float x2, float y2) => m_points.Add(new PointF(x2, y2));
		public void CubicTo(float x1, float y1, float x2, float y2, float x3, float y3) => m_points.Add(new PointF(x3, y3));
		/// <summary>
		/// The oval's centre is recorded instead of points on the arc, unlike Android.
		/// </summary>
		public void ArcTo(RectF oval, float startAngle, float sweepAngle) => m_points.Add(new PointF(oval.CenterX(), oval.CenterY()));
		public void AddRect(float left, float top, float right, float bottom, Direction dir) { MoveTo(left, top); LineTo(right, top); LineTo(right, bottom); LineTo(left, bottom); Close(); }
		public void AddRect(RectF rect, Direction dir) => AddRect(rect.Left, rect.Top, rect.Right, rect.Bottom, dir);
		public void AddCircle(float x, float y, float radius, Direction dir) => AddRect(x - radius, y - radius, x + radius, y + radius, dir);
		public void AddRoundRect(RectF rect, float rx, float ry, Direction dir) => AddRect(rect, dir);
		public void Close() { if (m_points.Count > 0) m_points.Add(new PointF(m_points[0].X, m_points[0].Y)); }
		public void Offset(float dx, float dy) { foreach (var p in m_points) p.Set(p.X + dx, p.Y + dy); }
		public void Transform(Matrix matrix)
		{
			foreach (var p in m_points)
			{
				var pts = new[] { p.X, p.Y };
				matrix.MapPoints(pts);
				p.Set(pts[0], pts[1]);
			}
		}
		public void ComputeBounds(RectF bounds, bool exact)
		{
			if (m_points.Count == 0) { bounds.Set(0, 0, 0, 0); return; }
			float l = float.MaxValue, t = float.MaxValue, r = float.MinValue, b = float.MinValue;
			foreach (var p in m_points) { l = Math.Min(l, p.X); t = Math.Min(t, p.Y); r = Math.Max(r, p.X); b = Math.Max(b, p.Y); }
			bounds.Set(l, t, r, b);
		}
	}

	public class PorterDuff : Java.Lang.Object
	{
		public enum Mode { Clear = 0, Src = 1, Dst = 2, SrcOver = 3, DstOver = 4, SrcIn = 5, DstIn = 6, SrcOut = 7, DstOut = 8, SrcAtop = 9, DstAtop = 10, Xor = 11, Multiply = 13, Screen = 14 }
	}

	public class PorterDuffXfermode : Java.Lang.Object
	{
		public PorterDuffXfermode(PorterDuff.Mode mode) { Mode = mode; }
		public PorterDuff.Mode Mode { get; }
	}

	public class PorterDuffColorFilter : Java.Lang.Object
	{
		public PorterDuffColorFilter(Color color, PorterDuff.Mode mode) { }
	}

	public class Region : Java.Lang.Object
	{
		public enum Op { Difference = 0, Intersect = 1, Union = 2, Xor = 3, ReverseDifference = 4, Replace = 5 }
	}

	public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

	public class Typeface : Java.Lang.Object
	{
		Typeface(TypefaceStyle style) { Style = style; }
		public TypefaceStyle Style { get; }
		public bool IsBold => (Style & TypefaceStyle.Bold) != 0;
		public static Typeface Default { get; } = new Typeface(TypefaceStyle.Normal);
		public static Typeface DefaultBold { get; } = new Typeface(TypefaceStyle.Bold);
		public static Typeface Monospace { get; } = new Typeface(TypefaceStyle.Normal);
		/// <summary>
		/// The family argument is ignored, so a Monospace family comes back as a plain typeface of
		/// the given style.
		/// </summary>
		public static Typeface Create(Typeface family, TypefaceStyle style) => new Typeface(style);
	}

	public class Paint : Java.Lang.Object
	{
		public Paint() { }
		/// <summary>
		/// Flags are kept apart from AntiAlias, Dither and the other boolean properties, so this
		/// constructor leaves those false; Android reads them from the same flags.
		/// </summary>
		public Paint(PaintFlags flags) { Flags = flags; }
		/// <summary>
		/// Flags, Typeface, AntiAlias and Xfermode are not copied, unlike Android, which copies
		/// every setting.
		/// </summary>
		public Paint(Paint paint) { Color = paint.Color; StrokeWidth = paint.StrokeWidth; TextSize = paint.TextSize; m_style = paint.m_style; TextAlign = paint.TextAlign; }

		public PaintFlags Flags { get; set; }
		public Color Color { get; set; } = Color.Black;
		public int Alpha { get => Color.A; set => Color = new Color(value, Color.R, Color.G, Color.B); }
		public float StrokeWidth { get; set; }
		public float TextSize { get; set; } = 12f;
		public Align TextAlign { get; set; } = Align.Left;
		public bool AntiAlias { get; set; }
		public bool FakeBoldText { get; set; }
		public bool Dither { get; set; }
		public bool FilterBitmap { get; set; }
		public Typeface Typeface { get; set; } = Typeface.Default;
		public PorterDuffXfermode Xfermode { get; private set; }
		Style m_style = Style.Fill;
		public void SetStyle(Style style) => m_style = style;
		public Style GetStyle() => m_style;
		public void SetARGB(int a, int r, int g, int b) => Color = new Color(a, r, g, b);
		public PorterDuffXfermode SetXfermode(PorterDuffXfermode xfermode) => Xfermode = xfermode;
		public void SetTypeface(Typeface typeface) => Typeface = typeface;
		public void SetShadowLayer(float radius, float dx, float dy, Color shadowColor) { }
		public void SetColorFilter(PorterDuffColorFilter filter) { }
		public void SetStrokeCap(Cap cap) { }
		public void SetStrokeJoin(Join join) { }

		/// <summary>Text width: an average glyph is 0.55 of the text size wide.</summary>
		public float MeasureText(string text) => (text?.Length ?? 0) * TextSize * 0.55f;

		public void GetTextBounds(string text, int start, int end, Rect bounds) => bounds.Set(0, (int)-TextSize, (int)MeasureText(text.Substring(start, end - start)), 0);

		public FontMetrics GetFontMetrics() => new FontMetrics { Ascent = -0.93f * TextSize, Descent = 0.24f * TextSize, Top = -1.06f * TextSize, Bottom = 0.27f * TextSize };
		public float Ascent() => -0.93f * TextSize;
		public float Descent() => 0.24f * TextSize;

		public sealed class Style : Java.Lang.Object
		{
			readonly string m_name;
			Style(string name) { m_name = name; }
			public override string ToString() => m_name;
			public static Style Fill { get; } = new Style("FILL");
			public static Style Stroke { get; } = new Style("STROKE");
			public static Style FillAndStroke { get; } = new Style("FILL_AND_STROKE");
		}

		public sealed class Align : Java.Lang.Object
		{
			readonly string m_name;
			Align(string name) { m_name = name; }
			public override string ToString() => m_name;
			public static Align Left { get; } = new Align("LEFT");
			public static Align Center { get; } = new Align("CENTER");
			public static Align Right { get; } = new Align("RIGHT");
		}

		public sealed class Cap : Java.Lang.Object { Cap() { } public static Cap Round { get; } = new Cap(); public static Cap Butt { get; } = new Cap(); public static Cap Square { get; } = new Cap(); }
		public sealed class Join : Java.Lang.Object { Join() { } public static Join Round { get; } = new Join(); public static Join Miter { get; } = new Join(); public static Join Bevel { get; } = new Join(); }

		public class FontMetrics : Java.Lang.Object
		{
			public float Ascent { get; set; }
			public float Descent { get; set; }
			public float Top { get; set; }
			public float Bottom { get; set; }
			public float Leading { get; set; }
		}
	}

	[Flags]
	public enum PaintFlags { AntiAlias = 1, FilterBitmap = 2, Dither = 4, UnderlineText = 8, StrikeThruText = 16, FakeBoldText = 32 }

	/// <summary>Keeps the clip and transform state of a drawing; draws nothing (there is no renderer).</summary>
	public class Canvas : Java.Lang.Object
	{
		readonly Stack<(Matrix, RectF)> m_saved = new Stack<(Matrix, RectF)>();
		Matrix m_matrix = new Matrix();
		RectF m_clip;

		public Canvas() { }
		public Canvas(Bitmap bitmap) : this(bitmap.Width, bitmap.Height) { }
		/// <summary>A view's canvas when it is drawn (nothing is kept).</summary>
		internal Canvas(int width, int height) { Width = width; Height = height; m_clip = new RectF(0, 0, Width, Height); }

		public int Width { get; private set; }
		public int Height { get; private set; }
		public Matrix Matrix { get => new Matrix(m_matrix); set => m_matrix = new Matrix(value); }
		public int SaveCount => m_saved.Count + 1;

		public int Save() { m_saved.Push((new Matrix(m_matrix), m_clip == null ? null : new RectF(m_clip))); return m_saved.Count; }
		/// <summary>
		/// Extra restores are ignored here; Android throws IllegalStateException on underflow.
		/// </summary>
		public void Restore() { if (m_saved.Count > 0) (m_matrix, m_clip) = m_saved.Pop(); }
		public void RestoreToCount(int saveCount) { while (m_saved.Count >= saveCount && m_saved.Count > 0) Restore(); }
		public void Translate(float dx, float dy) => m_matrix.PreTranslate(dx, dy);
		public void Scale(float sx, float sy) => m_matrix.PreScale(sx, sy);
		public void Scale(float sx, float sy, float px, float py) { m_matrix.PreTranslate(px, py); m_matrix.PreScale(sx, sy); m_matrix.PreTranslate(-px, -py); }
		/// <summary>
		/// Rotation leaves the matrix unchanged here, unlike Android.
		/// </summary>
		public void Rotate(float degrees) { }
		public void Concat(Matrix matrix) => m_matrix.PreConcat(matrix);
		public void SetMatrix(Matrix matrix) => m_matrix = new Matrix(matrix);

		/// <summary>
		/// The clip is replaced, not intersected with the current one, and the matrix is not
		/// applied; Android intersects and returns whether the result is non-empty.
		/// </summary>
		public bool ClipRect(RectF rect) { m_clip = new RectF(rect); return !rect.IsEmpty; }
		public bool ClipRect(Rect rect) => ClipRect(new RectF(rect));
		public bool ClipRect(float left, float top, float right, float bottom) => ClipRect(new RectF(left, top, right, bottom));
		/// <summary>
		/// The Region.Op is ignored; every clip replaces the previous one.
		/// </summary>
		public bool ClipRect(RectF rect, Region.Op op) => ClipRect(rect);
		public bool ClipRect(Rect rect, Region.Op op) => ClipRect(rect);
		public bool ClipRect(float left, float top, float right, float bottom, Region.Op op) => ClipRect(left, top, right, bottom);
		public bool ClipPath(Path path) { var r = new RectF(); path.ComputeBounds(r, true); return ClipRect(r); }
		public bool ClipPath(Path path, Region.Op op) => ClipPath(path);
		public bool GetClipBounds(Rect bounds) { if (m_clip == null) bounds.Set(0, 0, Width, Height); else m_clip.Round(bounds); return true; }
		public Rect ClipBounds { get { var r = new Rect(); GetClipBounds(r); return r; } }

		public void DrawColor(Color color) { }
		public void DrawColor(Color color, PorterDuff.Mode mode) { }
		public void DrawARGB(int a, int r, int g, int b) { }
		public void DrawRect(RectF rect, Paint paint) { }
		public void DrawRect(Rect rect, Paint paint) { }
		public void DrawRect(float left, float top, float right, float bottom, Paint paint) { }
		public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint) { }
		public void DrawCircle(float cx, float cy, float radius, Paint paint) { }
		public void DrawOval(RectF oval, Paint paint) { }
		public void DrawArc(RectF oval, float startAngle, float sweepAngle, bool useCenter, Paint paint) { }
		public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) { }
		public void DrawLines(float[] pts, Paint paint) { }
		public void DrawPoint(float x, float y, Paint paint) { }
		public void DrawPath(Path path, Paint paint) { }
		public void DrawText(string text, float x, float y, Paint paint) { }
		public void DrawText(string text, int start, int end, float x, float y, Paint paint) { }
		public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint) { }
		public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint) { }
		public void DrawBitmap(Bitmap bitmap, Rect src, RectF dst, Paint paint) { }
		public void DrawBitmap(Bitmap bitmap, Matrix matrix, Paint paint) { }
		public void DrawPaint(Paint paint) { }
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		public Rect Bounds { get; set; } = new Rect();
		public int Level { get; private set; }
		public int Alpha { get; set; } = 255;
		public virtual int IntrinsicWidth => -1;
		public virtual int IntrinsicHeight => -1;
		public bool SetLevel(int level) { var changed = Level != level; Level = level; return changed; }
		public void SetBounds(int left, int top, int right, int bottom) => Bounds = new Rect(left, top, right, bottom);
		public void SetAlpha(int alpha) => Alpha = alpha;
		public void SetColorFilter(Color color, PorterDuff.Mode mode) { }
		public void ClearColorFilter() { }
		public virtual void Draw(Canvas canvas) { }
		public Drawable Mutate() => this;
		public void InvalidateSelf() { }
	}

	public class ColorDrawable : Drawable
	{
		public ColorDrawable() { }
		public ColorDrawable(Color color) { Color = color; }
		public Color Color { get; set; }
	}

	public class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }
		public BitmapDrawable(Android.Content.Res.Resources res, Bitmap bitmap) { Bitmap = bitmap; }
		public Bitmap Bitmap { get; }
		public override int IntrinsicWidth => Bitmap?.Width ?? -1;
		public override int IntrinsicHeight => Bitmap?.Height ?? -1;
	}

	/// <summary>A drawable resource of the app (layer, selector, image): only its id is known.</summary>
	public class ResourceDrawable : Drawable
	{
		public ResourceDrawable(int resourceId) { ResourceId = resourceId; }
		public int ResourceId { get; }
		public override string ToString() => "@drawable/" + (Android.Content.Res.AppResources.GetName("Drawable", ResourceId) ?? ResourceId.ToString());
	}

	public class LevelListDrawable : Drawable
	{
		readonly List<(int Low, int High, Drawable Drawable)> m_levels = new List<(int, int, Drawable)>();
		public void AddLevel(int low, int high, Drawable drawable) => m_levels.Add((low, high, drawable));
		public Drawable Current => m_levels.Find(l => Level >= l.Low && Level <= l.High).Drawable;
	}

	public class GradientDrawable : Drawable
	{
		public void SetColor(Color color) { }
		public void SetStroke(int width, Color color) { }
		public void SetCornerRadius(float radius) { }
	}

	public class AnimationDrawable : Drawable
	{
		public bool IsRunning { get; private set; }
		public void Start() => IsRunning = true;
		public void Stop() => IsRunning = false;
	}
}

namespace Android.Text
{
	public class TextPaint : Android.Graphics.Paint
	{
		public TextPaint() { }
		public TextPaint(Android.Graphics.PaintFlags flags) : base(flags) { }
	}
}
