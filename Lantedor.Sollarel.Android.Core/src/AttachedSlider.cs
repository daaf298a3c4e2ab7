/*
 * Draws a vertical level picker as one pre-rendered bitmap per level, and maps screen-space touch
 * Y values to those levels. Build reads drawable ids and a level-description asset from XML
 * attributes, renders the images into a LevelListDrawable whose level is the selected index, and
 * measures the captions drawn above the image. A paired control feeds raw Y values to TouchSlide
 * and TouchRelease. These compute screen metrics and touch bands on first use and raise events
 * carrying the level's ActualValue. Level 0 is the bottom tick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Color = Android.Graphics.Color;
using Math = System.Math;
using Object = Java.Lang.Object;

namespace Lantedor.Sollarel.Android.Core
{
	public class AttachedSlider : ImageView, IAttachedSlider
	{
		private const int DisplayedValueTextSize = 12;
		private const int PaddingDisplayedValueText = 10;
		private const double TopBottomTickMarkPaddingRatio = 0.1;
		private bool m_disposed = false;
		/// <summary>
		/// Index applied by Show; null leaves the current level untouched.
		/// </summary>
		private int? m_defaultLevelOnShow = null;
		private string[] m_displayValues;
		private int m_height;
		private LevelListDrawable m_levelDrawable;
		private IEnumerable<SlidingButtonLevelDescription> m_listLevelDescriptions;
		/// <summary>
		/// True after Show until a slide enters the slider area; while true, slides below the area
		/// leave the slider visible.
		/// </summary>
		private bool m_manuallyShown;
		private int m_maxDisplayValueTextHeight;
		private int m_maxDisplayValueTextWidth;
		private int m_paddingDisplayValueText;
		private double m_ratio;
		private int[] m_screenLocation;
		/// <summary>
		/// Tick centre Y offsets inside the pre-rendered bitmaps, index 0 lowest; its length is the
		/// level count.
		/// </summary>
		private int[] m_sliderPositions;
		private int m_sliderWidth;
		private TextPaint m_textDrawingPaint;
		private int m_top;
		private TouchSpan[] m_touchYRanges;

		/// <summary>
		/// The drawable's level is the index into the level descriptions and m_displayValues, not
		/// the ActualValue.
		/// </summary>
		public int CurrentLevel => m_levelDrawable.Level;
		public override ViewStates Visibility { get; set; }

		#region Events

		public event EventHandler<int> LevelSelected;
		public event EventHandler<int> LevelChanged;
		public event EventHandler ControlsHidden;
		public event EventHandler SliderStarted;

		#endregion

		#region  Constructors

		public AttachedSlider(Context context)
			: base(context)
		{
			Build();
		}

		public AttachedSlider(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
			Build(attrs);
		}

		public AttachedSlider(Context context, IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{
			Build(attrs);
		}

		protected AttachedSlider(IntPtr javaReference, JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
		}

		#endregion


		protected override void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					if (m_textDrawingPaint != null)
					{
						m_textDrawingPaint.Dispose();
					}
					m_textDrawingPaint = null;
					if (m_levelDrawable != null)
					{
						m_levelDrawable.Dispose();
					}
					m_levelDrawable = null;
				}
			}
			m_disposed = true;

			base.Dispose(disposing);
		}

		/// <summary>
		/// A configuration change can move the view, so the cached screen metrics are dropped and
		/// rebuilt on next use.
		/// </summary>
		protected override void OnConfigurationChanged(Configuration newConfig)
		{
			m_screenLocation = null;
			base.OnConfigurationChanged(newConfig);
		}

		protected override void OnDraw(Canvas canvas)
		{
			Rect bounds = canvas.ClipBounds;
			// The image fills the area below the caption strip (tallest caption plus padding) and
			// is stretched to the measured slider width.
			m_levelDrawable.SetBounds(bounds.Left, (bounds.Top + m_maxDisplayValueTextHeight) + m_paddingDisplayValueText, bounds.Left + m_sliderWidth, bounds.Bottom);
			m_levelDrawable.Draw(canvas);

			// Called here so the touch bands are ready after the first draw; TouchSlide and
			// TouchRelease also call it.
			RefreshScreenMetrics();
			int level = CurrentLevel;
			canvas.DrawText(m_displayValues[level], 0, bounds.Top + m_maxDisplayValueTextHeight, m_textDrawingPaint);
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			// Only the height spec is read; the width follows from the guide image's aspect ratio.
			MeasureSpecMode mode = MeasureSpec.GetMode(heightMeasureSpec);
			int size = MeasureSpec.GetSize(heightMeasureSpec);

			int scaleHeight = size;
			if (mode == MeasureSpecMode.AtMost)
			{
				// AtMost takes 60% of the offered size, e.g. 1000 gives 600; Exactly and
				// Unspecified use the size as given.
				scaleHeight = (size * 6) / 10;
			}
			// Example: m_ratio 0.25 and 600 give 150 px; the measured width grows to the widest
			// caption if that is larger, and the height adds the caption strip.
			m_sliderWidth = Convert.ToInt32(m_ratio * scaleHeight);
			SetMeasuredDimension(Math.Max(m_sliderWidth, m_maxDisplayValueTextWidth), scaleHeight + m_maxDisplayValueTextHeight + m_paddingDisplayValueText);
		}

		public void Hide()
		{
			m_levelDrawable.SetLevel(0);
			m_manuallyShown = false;
			base.Visibility = ViewStates.Invisible;
			var handler = ControlsHidden;
			handler?.Invoke(this, null);
		}

		public void SetDefaultValueOnShow(int defaultValue)
		{
			// An ActualValue that is not in the descriptions clears any earlier default.
			int level = GetLevelForValue(defaultValue);
			if (level >= 0)
			{
				m_defaultLevelOnShow = level;
			}
			else
			{
				m_defaultLevelOnShow = null;
			}
		}

		public void Show()
		{
			if (m_defaultLevelOnShow.HasValue)
			{
				m_levelDrawable.SetLevel(m_defaultLevelOnShow.Value);
			}
			m_manuallyShown = true;
			base.Visibility = ViewStates.Visible;
			var handler = SliderStarted;
			handler?.Invoke(this, null);
		}

		public void TouchRelease(float rawY)
		{
			RefreshScreenMetrics();

			// Screen Y grows downward, so this accepts releases at or above the slider's bottom
			// edge; releases below select nothing.
			if (rawY <= (m_top + m_height))
			{
				int level = FindLevel(rawY);

				if (level >= 0)
				{
					var handler = LevelSelected;
					// Listeners receive the level's ActualValue, not its index.
					handler?.Invoke(this, m_listLevelDescriptions.ElementAt(level).ActualValue);
				}
			}
			// Hidden in every case, without raising ControlsHidden.
			base.Visibility = ViewStates.Invisible;
		}

		public void TouchSlide(float rawY)
		{
			RefreshScreenMetrics();

			if (rawY <= (m_top + m_height))
			{
				// Entering the area hands control to the slide, so a later slide below the area
				// hides the slider.
				m_manuallyShown = false;
				base.Visibility = ViewStates.Visible;
				int level = FindLevel(rawY);
				// Events fire only on an actual level change; a Y in a gap between bands (-1) is
				// ignored.
				if ((level >= 0) && (level != CurrentLevel))
				{
					m_levelDrawable.SetLevel(level);
					var handler = LevelChanged;
					handler?.Invoke(this, m_listLevelDescriptions.ElementAt(level).ActualValue);
				}
			}
			else if (!m_manuallyShown)
			{
				// Repeats on each slide event below the area, so ControlsHidden is raised each
				// time.
				base.Visibility = ViewStates.Invisible;
				var handler = ControlsHidden;
				handler?.Invoke(this, null);
			}
		}

		private void Build(IAttributeSet attrs = null)
		{
			if (attrs == null)
			{
				throw new Exception("AttachedSlider widget needs a list of XML attributes");
			}

			base.Visibility = ViewStates.Invisible;

			// Reads the slider, tick-guide and tick drawable ids plus the asset name of the
			// level-description XML.
			TypedArray styledAttrs = Context.Theme.ObtainStyledAttributes(attrs, Resource.Styleable.AttachedSlider, 0, 0);
			try
			{
				int sliderId = styledAttrs.GetResourceId(Resource.Styleable.AttachedSlider_slider, -1);
				int tickerguideId = styledAttrs.GetResourceId(Resource.Styleable.AttachedSlider_tickerguide, -1);
				int tickerId = styledAttrs.GetResourceId(Resource.Styleable.AttachedSlider_ticker, -1);
				string levelsDescriptionAsset = styledAttrs.GetString(Resource.Styleable.AttachedSlider_levelsdescription);

				var provider = new SlidingButtonLevelDescriptionsProvider(Context.Assets, levelsDescriptionAsset);
				m_listLevelDescriptions = provider.LevelDescriptions;
				m_levelDrawable = new LevelListDrawable();
				BuildLevelDrawables(m_levelDrawable, m_listLevelDescriptions, tickerguideId, tickerId, sliderId);
			}
			finally
			{
				styledAttrs.Recycle();
			}

			SetImageDrawable(m_levelDrawable);
			SetScaleType(ScaleType.FitXy);

			float density = Resources.DisplayMetrics.Density;
			m_paddingDisplayValueText = Convert.ToInt32(density * PaddingDisplayedValueText);

			m_textDrawingPaint = new TextPaint();
			m_textDrawingPaint.TextSize = density * DisplayedValueTextSize;
			m_textDrawingPaint.SetTypeface(Typeface.Default);
			m_textDrawingPaint.Color = Color.White;
			m_textDrawingPaint.SetShadowLayer(0.2f, 2f, 2f, Color.Black);

			m_displayValues = BuildDisplayValues(m_listLevelDescriptions);

			Rect[] textBounds = new Rect[m_displayValues.Length];
			float[] textWidths = new float[m_displayValues.Length];
			for (int i = 0; i < m_displayValues.Length; i++)
			{
				textBounds[i] = new Rect();
				textWidths[i] = m_textDrawingPaint.MeasureText(m_displayValues[i]);
				m_textDrawingPaint.GetTextBounds(m_displayValues[i], 0, m_displayValues[i].Length, textBounds[i]);
			}

			// Maxima over all captions size the caption strip that OnMeasure and OnDraw reserve.
			m_maxDisplayValueTextWidth = (int)Math.Ceiling(textWidths.Max());
			m_maxDisplayValueTextHeight = textBounds.Select(r => r.Bottom - r.Top).Max();
		}

		/// <summary>
		/// Screen-space counterpart of BuildDrawableSliderRelativePositions. Example: m_top 100,
		/// m_height 400, 5 ticks gives padding 20, interval (400-40)/4 = 90, and offsets 480, 390,
		/// 300, 210, 120.
		/// </summary>
		private int[] BuildAbsoluteLocationOffsets()
		{
			int padding = Convert.ToInt32((m_height * TopBottomTickMarkPaddingRatio) / 2);
			// Integer division leaves any remainder in the top gap, e.g. m_height 401 still gives
			// interval 90 and a 91 px last gap.
			int tickInterval = (m_height - (2 * padding)) / (m_sliderPositions.Length - 1);

			int[] offsets = new int[m_sliderPositions.Length];

			offsets[0] = m_top + m_height - padding;
			offsets[m_sliderPositions.Length - 1] = m_top + padding;

			for (int i = 1; i < m_sliderPositions.Length - 1; i++)
			{
				offsets[i] = offsets[i - 1] - tickInterval;
			}

			return offsets;
		}

		private string[] BuildDisplayValues(IEnumerable<SlidingButtonLevelDescription> listLevelDescriptions)
		{
			string[] values = new string[listLevelDescriptions.Count()];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = BuildDisplayValues(listLevelDescriptions.ElementAt(i));
			}
			return values;
		}

		private string BuildDisplayValues(SlidingButtonLevelDescription slidingButtonLevelDescription)
		{
			return $"{slidingButtonLevelDescription.DisplayValue} {Context.Resources.GetString(slidingButtonLevelDescription.DisplayUnitStringRessourceId)}";
		}

		/// <summary>
		/// Tick centres in the unscaled bitmap, bottom first. Example: height 200, 3 ticks gives
		/// padding Convert.ToInt32(10.0) = 10, interval 90, and offsets 190, 100, 10;
		/// Convert.ToInt32 rounds halves to even.
		/// </summary>
		private int[] BuildDrawableSliderRelativePositions(int numTicks, int height)
		{
			int padding = Convert.ToInt32((height * TopBottomTickMarkPaddingRatio) / 2);
			int tickInterval = (height - (2 * padding)) / (numTicks - 1);

			int[] offsets = new int[numTicks];

			offsets[0] = height - padding;
			offsets[numTicks - 1] = padding;

			for (int i = 1; i < numTicks - 1; i++)
			{
				offsets[i] = offsets[i - 1] - tickInterval;
			}
			return offsets;
		}

		private void BuildLevelDrawables(LevelListDrawable levelDrawable, IEnumerable<SlidingButtonLevelDescription> listLevelDescriptions, int tickerguideId, int tickerId, int sliderId)
		{
			int numTicks = listLevelDescriptions.Count();
			// Spacing divides by numTicks - 1, so at least two levels are required.
			if (numTicks < 2)
			{
				throw new Exception($"Unsupported slider tick count: {numTicks}");
			}

			var tickerguideDrawable = ContextCompat.GetDrawable(Context, tickerguideId);
			var tickerDrawable = ContextCompat.GetDrawable(Context, tickerId);
			var sliderDrawable = ContextCompat.GetDrawable(Context, sliderId);

			var height = tickerguideDrawable.IntrinsicHeight;
			var width = tickerguideDrawable.IntrinsicWidth;
			m_ratio = (double)width / height;

			m_sliderPositions = BuildDrawableSliderRelativePositions(numTicks, height);

			var levelDrawablesToAdd = GenerateDrawables(m_sliderPositions, width, height, tickerguideDrawable, tickerDrawable, sliderDrawable);

			for (int levelIndex = 0; levelIndex < levelDrawablesToAdd.Length; levelIndex++)
			{
				// Level number equals list index, so SetLevel(i) shows the bitmap with tick i
				// highlighted.
				levelDrawable.AddLevel(levelIndex, levelIndex, levelDrawablesToAdd[levelIndex]);
			}

			SetImageDrawable(levelDrawable);
			SetScaleType(ScaleType.FitXy);
		}

		/// <summary>
		/// Needs m_touchYRanges from RefreshScreenMetrics. With the 5-tick example bands (delta
		/// 45): y 520 returns 0, y 300 falls in 255–345 and returns 2, y 90 returns 4.
		/// </summary>
		private int FindLevel(float rawY)
		{
			if (rawY > m_touchYRanges[0].Bottom)
			{
				return 0;
			}
			if (rawY <= m_touchYRanges[m_touchYRanges.Length - 1].Top)
			{
				return m_touchYRanges.Length - 1;
			}
			for (int i = 0; i < m_touchYRanges.Length; i++)
			{
				var touchSpan = m_touchYRanges[i];
				// Bands are open at Top and closed at Bottom, so a boundary y such as 345 goes to
				// the higher level, 2.
				if ((rawY <= touchSpan.Bottom) && (rawY > touchSpan.Top))
				{
					return i;
				}
			}
			// Returned for a y in a gap between bands, which integer rounding of delta can leave;
			// callers ignore -1.
			return -1;
		}

		/// <summary>
		/// Renders one level's bitmap: the guide at full height, then every position drawn with the
		/// tick image, except index level, which gets the slider image.
		/// </summary>
		private Drawable GenerateDrawable(int level, int[] sliderPositions, int width, int height, Drawable tickGuide, Drawable tick, Drawable slider)
		{
			Bitmap bitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
			Canvas canvas = new Canvas(bitmap);

			int guideWidth = height;
			var guideRatio = (double)tickGuide.IntrinsicWidth / tickGuide.IntrinsicHeight;
			int scaledGuideWidth = Convert.ToInt32(guideWidth * guideRatio);

			tickGuide.Bounds = new global::Android.Graphics.Rect(0, 0, scaledGuideWidth, height);
			tickGuide.Draw(canvas);

			for (int i = 0; i < sliderPositions.Length; i++)
			{
				var drawable = tick;
				if (i == level)
				{
					drawable = slider;
				}

				var ratio = (double)drawable.IntrinsicHeight / drawable.IntrinsicWidth;

				int tickWidth = width;
				// Each marker spans the full bitmap width, keeps its aspect ratio in height and is
				// centred on its position; anything beyond the bitmap is clipped.
				int scaledTickHeight = Convert.ToInt32(tickWidth * ratio);

				int offsetTop = sliderPositions[i] - (scaledTickHeight / 2);
				int offsetBottom = offsetTop + scaledTickHeight;

				int offsetLeft = 0;
				int offsetRight = offsetLeft + tickWidth;

				drawable.Bounds = new global::Android.Graphics.Rect(offsetLeft, offsetTop, offsetRight, offsetBottom);
				drawable.Draw(canvas);
			}

			return new BitmapDrawable(bitmap);
		}

		private Drawable[] GenerateDrawables(int[] sliderPositions, int width, int height, Drawable tickGuide, Drawable tick, Drawable slider)
		{
			Drawable[] levelDrawables = new Drawable[sliderPositions.Length];

			for (int i = 0; i < sliderPositions.Length; i++)
			{
				levelDrawables[i] = GenerateDrawable(i, sliderPositions, width, height, tickGuide, tick, slider);
			}
			return levelDrawables;
		}

		/// <summary>
		/// Linear search by ActualValue; the first match wins for duplicates, and -1 means none.
		/// </summary>
		private int GetLevelForValue(int value)
		{
			int level = 0;
			foreach (var levelDescription in m_listLevelDescriptions)
			{
				if (levelDescription.ActualValue == value)
				{
					return level;
				}

				level++;
			}
			return -1;
		}

		private void RefreshScreenMetrics()
		{
			// Computed once and reused until OnConfigurationChanged clears m_screenLocation.
			if (m_screenLocation == null)
			{
				int[] loc = new int[2];
				GetLocationOnScreen(loc);
				// m_top and m_height cover only the image area below the caption strip, in screen
				// coordinates.
				m_top = loc[1] + m_maxDisplayValueTextHeight + m_paddingDisplayValueText;
				m_height = Height - (m_maxDisplayValueTextHeight + m_paddingDisplayValueText);
				m_screenLocation = loc;

				m_touchYRanges = new TouchSpan[m_sliderPositions.Length];
				// Compute Y ranges
				int[] offsets = BuildAbsoluteLocationOffsets();
				int maxOffset = offsets.Max();
				int minOffset = offsets.Min();
				// Half the average tick spacing, e.g. (480 - 120) / (2 * 4) = 45 in the 5-tick
				// example.
				int delta = (maxOffset - minOffset) / (2 * (offsets.Length - 1));

				// The end bands reach the image edges: in that example, level 0 spans 435 to 500
				// and the top level spans 100 to 165.
				m_touchYRanges[0] = new TouchSpan(maxOffset - delta, m_top + m_height);
				m_touchYRanges[m_sliderPositions.Length - 1] = new TouchSpan(m_top, minOffset + delta);
				for (int i = 1; i < m_sliderPositions.Length - 1; i++)
				{
					m_touchYRanges[i] = new TouchSpan(offsets[i] - delta, offsets[i] + delta);
				}
			}
		}

		private class TouchSpan
		{
			public int Bottom { get; private set; }
			public int Top { get; private set; }

			public TouchSpan(int top, int bottom)
			{
				Top = top;
				Bottom = bottom;
			}
		}
	}
}
