using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Lantedor.Mobile.Core;
using Lantedor.Mobile.Core.Android;

namespace Lantedor.ScMobile.Android.Core
{
    /// Desc.:
    /// The Attached slider class is a vertical slider that can locate itself just above a sliding button for
    /// a fluent user experience. For the widget to work, the process flows as such:
    ///  1. The attached slider has to be instanciated from a layout with its XML attributes (slider, ticker guide,
    /// ticker and levels description) set; otherwise it throws.
    ///  2. The SlidingButtonLevelDescription class is used to populate the available drawing levels of the attached slider
    /// from the XML levels description asset.
    /// Usage of the widget:
    ///  1. Make sure to subscribe to the LevelSelected event to get the selected slider value
    ///  2. The sliding button picks up the attached slider through its attachedslider attribute
    ///  3. The sliding button drives the slider through TouchSlide while scrolling and TouchRelease for ACTION_UP

    public class AttachedSlider : ImageView, IAttachedSlider
    {
        private const int DisplayedValueTextSize = 12;
        private const int PaddingDisplayedValueText = 10;
        private const double TopBottomTickMarkPaddingRatio = 0.1;

        /// <summary>
        /// Generated level bitmaps and tick positions, in the pixels of the tick guide's intrinsic
        /// size. The last built instance is cached in s_drawingInfo and shared by sliders with the same ticks and drawables.
        /// </summary>
        private class DrawingInfo
        {
            public int Height { get; }
            public IEnumerable<Drawable> LevelDrawables { get; }
            public IEnumerable<int> SliderPositions { get; }
            public int Width { get; }

            public DrawingInfo(int width, int height, IEnumerable<Drawable> levelDrawables, IEnumerable<int> sliderPositions)
            {
                Width = width;
                Height = height;
                LevelDrawables = levelDrawables;
                SliderPositions = sliderPositions;
            }
        }

        /// <summary>
        /// Screen Y range for one level. FindLevel counts a touch inside when Top &lt; y &lt;=
        /// Bottom.
        /// </summary>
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

        public event EventHandler<int> LevelSelected;

        /// <summary>
        /// Rebuilt whenever a slider's tick count or drawable attributes differ from the cached
        /// ones. Later instances with the same ones reuse these bitmaps.
        /// </summary>
        private static DrawingInfo s_drawingInfo;
        private static Tuple<int, int, int, int> s_drawingInfoKey;
        private int? m_defaultLevelOnShow;
        private string[] m_displayValues;
        private bool m_disposed;
        private int m_height;
        private LevelListDrawable m_levelDrawable;
        private IEnumerable<SlidingButtonLevelDescription> m_listLevelDescriptions;
        private bool m_manuallyShown;
        private int m_maxDisplayValueTextHeight;
        private int m_maxDisplayValueTextWidth;
        private int m_paddingDisplayValueText;
        private double m_ratio;
        private int[] m_screenLocation;
        private int[] m_sliderPositions;
        private int m_sliderWidth;
        private TextPaint m_textDrawingPaint;
        private int m_top;
        private TouchSpan[] m_touchYRanges;

        /// <summary>
        /// Index into the level list. Level 0 is the bottom tick and also the index into
        /// m_displayValues.
        /// </summary>
        public int CurrentLevel { get { return m_levelDrawable.Level; } }

        /// <summary>
        /// Auto-property: assignments through it never reach the Android view. This class shows and
        /// hides itself only through base.Visibility.
        /// </summary>
        public override ViewStates Visibility { get; set; }

        public AttachedSlider(Context context) : base(context)
        {
            // Build throws without attributes, so this constructor always fails. The widget must
            // be inflated from a layout.
            Build();
        }

        public AttachedSlider(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Build(attrs);
        }

        public AttachedSlider(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Build(attrs);
        }

        /// <summary>
        /// Used by the runtime to wrap an existing Java object. Build is not run, so no drawables
        /// or touch ranges exist.
        /// </summary>
        protected AttachedSlider(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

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

        protected override void OnConfigurationChanged(Configuration newConfig)
        {
            // The screen position can change after rotation. Clearing it makes
            // RefreshScreenMetrics rebuild the touch spans on the next draw or touch.
            m_screenLocation = null;
            base.OnConfigurationChanged(newConfig);
        }

        protected override void OnDraw(Canvas canvas)
        {
            var clipBounds = canvas.ClipBounds;

            // The top of the view is reserved for the value text (text height plus padding). The
            // level drawable fills the rest.
            m_levelDrawable.SetBounds(
                left: clipBounds.Left,
                top: clipBounds.Top + m_maxDisplayValueTextHeight + m_paddingDisplayValueText,
                right: clipBounds.Left + m_sliderWidth,
                bottom: clipBounds.Bottom);
            m_levelDrawable.Draw(canvas);

            // Called here so touch spans are computed once the view has a real position and
            // Height. Touch handlers rely on them.
            RefreshScreenMetrics();

            var level = CurrentLevel;
            // Left-aligned at x 0, with the baseline at the bottom of the reserved text row.
            canvas.DrawText(
                text: m_displayValues[level],
                x: 0f,
                y: clipBounds.Top + m_maxDisplayValueTextHeight,
                paint: m_textDrawingPaint);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // This function is entirely dependent upon the graphical resource we pass to the LevelListDrawable. If
            // the resource is marked as having no specific width/height, then the API documentation indicates that we
            // should do hardwire the dimensions.
            var specMode = MeasureSpec.GetMode(heightMeasureSpec);
            var specSize = MeasureSpec.GetSize(heightMeasureSpec);
            int drawableHeight = specSize;
            if (specMode == MeasureSpecMode.AtMost)
            {
                // Within this maximum size, use six tenths of the available height.
                drawableHeight = specSize * 6 / PaddingDisplayedValueText;
            }

            // Update the slider width for placing touch locations.
            m_sliderWidth = Convert.ToInt32(m_ratio * drawableHeight);

            // Measurement is set by invoking the SetMeasuredDimension() method
            SetMeasuredDimension(
                Math.Max(m_sliderWidth, m_maxDisplayValueTextWidth),
                drawableHeight + m_maxDisplayValueTextHeight + m_paddingDisplayValueText);
        }

        public void Hide()
        {
            // The level is reset to the bottom tick, so a later Show without a default value
            // starts there.
            m_levelDrawable.SetLevel(0);
            m_manuallyShown = false;
            base.Visibility = ViewStates.Invisible;
        }

        public void SetDefaultValueOnShow(int defaultValue)
        {
            // An unknown value clears the default. Show then keeps whatever level is current.
            var defaultLevel = GetLevelForValue(defaultValue);
            if (defaultLevel >= 0)
            {
                m_defaultLevelOnShow = defaultLevel;
            }
            else
            {
                m_defaultLevelOnShow = null;
            }
        }

        public void Show()
        {
            if (m_defaultLevelOnShow != null)
            {
                m_levelDrawable.SetLevel(m_defaultLevelOnShow.Value);
            }

            m_manuallyShown = true;
            base.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Screen Y grows downward. Releasing below the slider's bottom edge selects nothing, but
        /// the slider is hidden either way.
        /// </summary>
        public void TouchRelease(float rawY)
        {
            RefreshScreenMetrics();

            if (rawY <= m_top + m_height)
            {
                var selection = FindLevel(rawY);
                if (selection >= 0)
                {
                    var tempHandler = LevelSelected;
                    if (tempHandler != null)
                    {
                        // The handler receives the level's ActualValue from the XML, not its
                        // index.
                        tempHandler(this, m_listLevelDescriptions.ElementAt(selection).ActualValue);
                    }
                }
            }

            base.Visibility = ViewStates.Invisible;
        }

        /// <summary>
        /// Above the bottom edge, the slider becomes a drag-driven display. Clearing
        /// m_manuallyShown lets a later move below the edge hide it. A slider opened by long press
        /// stays visible when the finger leaves.
        /// </summary>
        public void TouchSlide(float rawY)
        {
            RefreshScreenMetrics();

            if (rawY <= m_top + m_height)
            {
                m_manuallyShown = false;
                base.Visibility = ViewStates.Visible;

                var newLevel = FindLevel(rawY);
                if (newLevel >= 0 && newLevel != CurrentLevel)
                {
                    // Touches in a gap between spans (-1) keep the current level.
                    m_levelDrawable.SetLevel(newLevel);
                }
            }
            else if (!m_manuallyShown)
            {
                base.Visibility = ViewStates.Invisible;
            }
        }

        /// <summary>
        ///   Builds the attached slider. many steps are required and included in this function:
        ///  1. Set the thumb (slider) drawables
        ///  2. Define the XML file to use to find the drawables level description (including the thumb drawable)
        ///  3. Initialize the display value text paint to a color, size and position. This is done here once to not
        /// load the GPU everytime OnDraw is used.
        /// </summary>
        /// <param name="attrs">Attrs.</param>
        private void Build(IAttributeSet attrs = null)
        {
            if (attrs == null)
            {
                throw new Exception("AttachedSlider widget needs a list of XML attributes");
            }

            // Hide the object as soon as it is created: set default widget visibility to be that of hidden. The FindView()
            // mechanism actually create an instance of the attached slider, so in order not for it to intercept touch, we 
            // need to build this widget as soon as possible... in the constructor. Therefore many other commands have to
            // be executed at that point too
            base.Visibility = ViewStates.Invisible;

            // The TypedArray must be recycled even when asset loading or drawable generation
            // throws, hence the finally.
            var arrayXmlParameters = Context.Theme.ObtainStyledAttributes(attrs, Resource.Styleable.AttachedSlider, 0, 0);
            try
            {
                var sliderDrawableResourceId = arrayXmlParameters.GetResourceId(Resource.Styleable.AttachedSlider_slider, -1);
                var tickGuiderDrawableResourceId = arrayXmlParameters.GetResourceId(Resource.Styleable.AttachedSlider_tickerguide, -1);
                var tickDrawableResourceId = arrayXmlParameters.GetResourceId(Resource.Styleable.AttachedSlider_ticker, -1);
                var displayValueAssetFileName = arrayXmlParameters.GetString(Resource.Styleable.AttachedSlider_levelsdescription);

                var levelDescriptionProvider = new SlidingButtonLevelDescriptionsProvider(Context.Assets, displayValueAssetFileName);
                // Reading LevelDescriptions forces the asset to load now. A missing or invalid
                // asset throws from the constructor.
                m_listLevelDescriptions = levelDescriptionProvider.LevelDescriptions;

                m_levelDrawable = new LevelListDrawable();
                BuildLevelDrawables(m_listLevelDescriptions, tickGuiderDrawableResourceId, tickDrawableResourceId, sliderDrawableResourceId);
            }
            finally
            {
                arrayXmlParameters.Recycle();
            }

            SetImageDrawable(m_levelDrawable);
            this.SetScaleType(ImageView.ScaleType.FitXy);

            // Calculate the dimensions of the display value text box and record the width of the widest box, to later accomodate
            // a centered widget at use. The reason the width/height have to be stored is because many
            // functions in the code will need them to handle touch specific touch areas for slider level selection
            var density = Resources.DisplayMetrics.Density;
            // The constants are in dp. At density 2 the padding is 20 px and the text size 24 px.
            m_paddingDisplayValueText = Convert.ToInt32(density * PaddingDisplayedValueText);

            m_textDrawingPaint = new TextPaint();
            m_textDrawingPaint.TextSize = density * DisplayedValueTextSize;
            m_textDrawingPaint.SetTypeface(Typeface.Default);
            m_textDrawingPaint.Color = Color.White;
            m_textDrawingPaint.SetShadowLayer(0.2f, 2.0f, 2.0f, Color.Black);

            m_displayValues = BuildDisplayValues(m_listLevelDescriptions);

            var rects = new Rect[m_displayValues.Length];
            var textSize = new float[m_displayValues.Length];
            for (int i = 0; i < m_displayValues.Length; ++i)
            {
                rects[i] = new Rect();
                textSize[i] = m_textDrawingPaint.MeasureText(m_displayValues[i]);
                m_textDrawingPaint.GetTextBounds(
                    text: m_displayValues[i],
                    start: 0,
                    end: m_displayValues[i].Length,
                    bounds: rects[i]
                );
            }
            // The widest text (rounded up) and tallest text bounds size the view in OnMeasure and
            // position the drawable in OnDraw.
            m_maxDisplayValueTextWidth = (int)Math.Ceiling(textSize.Max());
            m_maxDisplayValueTextHeight = rects.Select(r => r.Bottom - r.Top).Max();
        }

        private int[] BuildAbsoluteLocationOffsets()
        {
            // Index 0 is the bottom tick. With m_top 0, height 400 and 5 ticks: padding 20,
            // interval (400-40)/4 = 90, offsets 380, 290, 200, 110, 20. The integer remainder ends
            // up between the last middle tick and the top one. At least two ticks are guaranteed
            // by BuildLevelDrawables, so the division never has a zero divisor.
            var padding = Convert.ToInt32(m_height * TopBottomTickMarkPaddingRatio / 2d);
            var tickIntervals = (m_height - 2 * padding) / (m_sliderPositions.Length - 1);
            var locationOffsets = new int[m_sliderPositions.Length];
            locationOffsets[0] = m_top + m_height - padding;
            locationOffsets[m_sliderPositions.Length - 1] = m_top + padding;
            for (var i = 1; i < m_sliderPositions.Length - 1; ++i)
            {
                locationOffsets[i] = locationOffsets[i - 1] - tickIntervals;
            }
            return locationOffsets;
        }

        private string[] BuildDisplayValues(IEnumerable<SlidingButtonLevelDescription> listLevelDescriptions)
        {
            // Enumeration order of the descriptions defines the level index of each text.
            var computedArray = new string[listLevelDescriptions.Count()];

            for (int i = 0; i < computedArray.Length; i++)
            {
                computedArray[i] = BuildDisplayValues(listLevelDescriptions.ElementAt(i));
            }

            return computedArray;
        }

        private string BuildDisplayValues(SlidingButtonLevelDescription slidingButtonLevelDescription)
        {
            // Value, a space, then the unit text looked up from the resolved string resource id.
            return string.Format("{0} {1}",
                slidingButtonLevelDescription.DisplayValue, Context.Resources.GetString(slidingButtonLevelDescription.DisplayUnitStringRessourceId));
        }

        private int[] BuildDrawableSliderRelativePositions(int numTicks, int height)
        {
            // Same layout as BuildAbsoluteLocationOffsets, but relative to the drawable. With
            // height 200 and 3 ticks: padding 10, interval 90, positions 190, 100, 10.
            var padding = Convert.ToInt32(height * TopBottomTickMarkPaddingRatio / 2d);
            var sliderTickInterval = (height - 2 * padding) / (numTicks - 1);
            var sliderPositions = new int[numTicks];
            sliderPositions[0] = height - padding;
            sliderPositions[numTicks - 1] = padding;
            for (var i = 1; i < numTicks - 1; ++i)
            {
                sliderPositions[i] = sliderPositions[i - 1] - sliderTickInterval;
            }
            return sliderPositions;
        }

        /// <summary>
        ///   Builds the level drawables: the level drawable is the slider which doesn't move, but has each of its defined
        /// (by the level list description) level set to a particular graphic: indicating a 'ON' or a 'OFF' light. To create
        /// the ON / OFF graphic the description list is used to know how many 'tickers' to draw, then the ticker guide,
        /// ticker and slider drawables are used to place the tickers on the image, with the slider drawn at the level's
        /// position. Then for each graphic a level is created 
        /// </summary>
        private void BuildLevelDrawables(
            IEnumerable<SlidingButtonLevelDescription> listLevelDescriptions,
            int tickerguideId, int tickerId, int sliderId)
        {
            var listCount = listLevelDescriptions.Count();
            // Fewer than two ticks would divide by zero when spacing the ticks.
            if (listCount < 2)
            {
                throw new Exception(string.Format("Unsupported slider tick count: {0}", listCount));
            }

            var info = GetDrawingInfo(listCount, tickerguideId, tickerId, sliderId);

            m_sliderPositions = info.SliderPositions.ToArray();
            m_ratio = (double)info.Width / info.Height;

            // Level i maps to the bitmap with the slider on tick i, so SetLevel(i) moves the
            // slider.
            int levelDrawableToken = 0;
            foreach (var drawable in info.LevelDrawables)
            {
                m_levelDrawable.AddLevel(levelDrawableToken, levelDrawableToken, drawable);
                levelDrawableToken++;
            }
            SetImageDrawable(m_levelDrawable);
            this.SetScaleType(ImageView.ScaleType.FitXy);
        }

        /// <summary>
        /// Touches beyond the outer spans clamp to the first or last level. Returns -1 for a Y in
        /// no span. Touch spans must have been built by RefreshScreenMetrics.
        /// </summary>
        int FindLevel(float rawY)
        {
            if (rawY > m_touchYRanges[0].Bottom)
            {
                return 0;
            }

            if (rawY <= m_touchYRanges[m_touchYRanges.Length - 1].Top)
            {
                return m_touchYRanges.Length - 1;
            }

            for (int i = 0; i < m_touchYRanges.Length; ++i)
            {
                TouchSpan span = m_touchYRanges[i];
                if (rawY <= span.Bottom && rawY > span.Top)
                {
                    return i;
                }
            }
            return -1;
        }

        private Drawable GenerateDrawable(
            int level, int[] sliderPositions, int width, int height, Drawable tickGuide, Drawable tick, Drawable slider)
        {
            // One bitmap per level. The guide is drawn at full height keeping its aspect ratio.
            // Each tick and the slider are drawn at full width, vertically centred on their
            // position. Intrinsic sizes must be positive for the ratios.
            var bitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
            var canvas = new Canvas(bitmap);

            int drawableWidth, drawableHeight;
            double tickerGuideRatio, tickRatio;

            drawableHeight = height;
            tickerGuideRatio = tickGuide.IntrinsicWidth / (double)tickGuide.IntrinsicHeight;
            drawableWidth = Convert.ToInt32(drawableHeight * tickerGuideRatio);
            tickGuide.SetBounds(0, 0, drawableWidth, height);
            tickGuide.Draw(canvas);

            for (int i = 0; i < sliderPositions.Length; ++i)
            {
                var drawable = tick;
                if (i == level)
                {
                    drawable = slider;
                }

                drawableWidth = width;
                tickRatio = drawable.IntrinsicHeight / (double)drawable.IntrinsicWidth;
                drawableHeight = Convert.ToInt32(drawableWidth * tickRatio);

                int top = sliderPositions[i] - (drawableHeight / 2);
                int bottom = top + drawableHeight;
                int left = 0;
                int right = left + drawableWidth;
                drawable.SetBounds(left, top, right, bottom);
                drawable.Draw(canvas);
            }

            return new BitmapDrawable(bitmap);
        }

        private Drawable[] GenerateDrawables(int[] sliderPositions, int width, int height, Drawable tickGuide, Drawable tick, Drawable slider)
        {
            var level = new Drawable[sliderPositions.Length];
            for (int i = 0; i < sliderPositions.Length; i++)
            {
                level[i] = GenerateDrawable(i, sliderPositions, width, height, tickGuide, tick, slider);
            }
            return level;
        }

        private DrawingInfo GetDrawingInfo(int numTicks, int tickerguideId, int tickerId, int sliderId)
        {
            // Guards the shared static cache so only one instance generates the bitmaps.
            lock (s_lockDrawingInfo)
            {
                var key = Tuple.Create(numTicks, tickerguideId, tickerId, sliderId);
                if (s_drawingInfo == null || !key.Equals(s_drawingInfoKey))
                {
                    var tickGuide = Resources.GetDrawable(tickerguideId);
                    var tick = Resources.GetDrawable(tickerId);
                    var slider = Resources.GetDrawable(sliderId);

                    // Bitmaps use the guide's intrinsic size. FitXy stretches them to the measured
                    // view.
                    var drawableHeight = tickGuide.IntrinsicHeight;
                    var drawableWidth = tickGuide.IntrinsicWidth;

                    var drawableSliderRelativePositions = BuildDrawableSliderRelativePositions(numTicks, drawableHeight);
                    var drawableLevels = GenerateDrawables(drawableSliderRelativePositions, drawableWidth, drawableHeight, tickGuide, tick, slider);
                    s_drawingInfo = new DrawingInfo(drawableWidth, drawableHeight, drawableLevels, drawableSliderRelativePositions);
                    s_drawingInfoKey = key;
                }
                return s_drawingInfo;
            }
        }

        /// <summary>
        /// The first description with a matching ActualValue wins. Returns -1 when none matches.
        /// </summary>
        private int GetLevelForValue(int value)
        {
            int level = 0;
            foreach (var entry in m_listLevelDescriptions)
            {
                if (entry.ActualValue == value) return level;
                level++;
            }
            return -1;
        }

        private void RefreshScreenMetrics()
        {
            // Computed once and kept until a configuration change. If the view later moves on
            // screen, touches are still mapped to the old position.
            if (m_screenLocation == null)
            {
                int[] location = new int[2];
                GetLocationOnScreen(location);
                m_top = location[1] + m_maxDisplayValueTextHeight + m_paddingDisplayValueText;
                m_height = Height - (m_maxDisplayValueTextHeight + m_paddingDisplayValueText);
                m_screenLocation = location;
                m_touchYRanges = new TouchSpan[m_sliderPositions.Length];

                int[] offsets = BuildAbsoluteLocationOffsets();
                int maxOffset = offsets.Max();
                int minOffset = offsets.Min();
                // Half the average tick spacing. For offsets 380..20 over 5 ticks it is
                // (380-20)/(2*4) = 45, so tick 290 covers 245–335 and meets its neighbours' spans.
                int quantumHeight = (maxOffset - minOffset) / (2 * (offsets.Length - 1));

                // The outer spans stretch to the view's bottom and top edges, so the padding areas
                // select the end levels.
                m_touchYRanges[0] = new TouchSpan(maxOffset - quantumHeight, m_top + m_height);
                m_touchYRanges[m_sliderPositions.Length - 1] = new TouchSpan(m_top, minOffset + quantumHeight);
                for (int i = 1; i < m_sliderPositions.Length - 1; ++i)
                {
                    m_touchYRanges[i] = new TouchSpan(offsets[i] - quantumHeight, offsets[i] + quantumHeight);
                }
            }
        }

        private static object s_lockDrawingInfo = new object();
    }
}
