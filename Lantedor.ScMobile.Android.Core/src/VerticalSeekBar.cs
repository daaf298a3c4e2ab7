using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// SeekBar drawn and laid out rotated by -90 degrees, so the minimum is at the bottom and the
    /// maximum at the top.
    /// </summary>
    public class VerticalSeekBar : SeekBar
    {  
        public VerticalSeekBar(Context context) : base(context)
        { }
        public VerticalSeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
        { }
        public VerticalSeekBar(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        { }

        protected override void OnDraw(Canvas canvas)
        {
            // Rotating by -90 puts the drawing above the canvas; translating by -Height brings it
            // back into view.
            canvas.Rotate(-90);
            canvas.Translate(-Height, 0);
            base.OnDraw(canvas);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Width and height specs are swapped so the base measures as a horizontal bar, then
            // the result is swapped back.
            base.OnMeasure(heightMeasureSpec, widthMeasureSpec);
            SetMeasuredDimension(MeasuredHeight, MeasuredWidth);
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            // The base sees the sizes swapped, matching the rotated drawing.
            base.OnSizeChanged(h, w, oldh, oldw);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            if (!Enabled)
                return false;

            switch (e.Action)
            {
                case MotionEventActions.Down:
                case MotionEventActions.Move:
                case MotionEventActions.Up:
                    // Y is inverted: with Max 100, Height 200 and y 50, progress is 100 - 25 = 75.
                    // No clamp is applied, so a touch dragged outside the bar gives a value the
                    // SeekBar must limit itself.
                    Progress = Max - (int)(Max * e.GetY() / base.Height);
                    // Called again to make the base recompute the thumb position for the new
                    // progress.
                    OnSizeChanged(base.Width, base.Height, 0, 0);
                    break;

                case MotionEventActions.Cancel:
                    break;
            }
            return true;
        }
    }
}
