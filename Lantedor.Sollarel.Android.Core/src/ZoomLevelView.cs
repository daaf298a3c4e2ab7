/*
 * Shows the current digital zoom factor as text, plus a cancel button, inside a RelativeLayout
 * inflated from the zoomlevel layout. Setting ZoomParams refreshes the text, and clicking the
 * button raises DigitalZoomCancelled. OnLayout overrides the inflated positions: the text sits a
 * little left of and above center, and the button becomes a square in the top-right corner. A
 * TouchDelegate on the button's parent widens its touch area.
 */
using System;

using Android.Content;
using Android.Util;
using Android.Widget;
using Android.Runtime;
using Android.Views;
using Android.Graphics;

namespace Lantedor.Sollarel.Android.Core
{
    public class ZoomLevelView : RelativeLayout
    {
        private TextView m_zoomFactor;
        private ImageButton m_cancelDigitalZoomButton;
        private TouchDelegate m_cancelDigitalZoomButtonTouchDelegate;

        private DigitalZoomArgs m_zoomParams;
        /// <summary>
        /// Never null: the setter replaces null with 1x and no translation, and every assignment
        /// rewrites the label.
        /// </summary>
        public DigitalZoomArgs ZoomParams 
        {
            get { return m_zoomParams; } 
            set
            {
                if(value == null)
                {
                    value = new DigitalZoomArgs(1f, 0, 0, new Matrix());
                }
                m_zoomParams = value;
                RefreshZoomFactorView();
            }
        }

        public event EventHandler DigitalZoomCancelled;
        
        public ZoomLevelView(Context context) : base(context)
        {
            Initialize(context);
        }

        public ZoomLevelView(Context context, IAttributeSet attrs) :
            base(context, attrs)
        {
            Initialize(context);
        }

        public ZoomLevelView(Context context, IAttributeSet attrs, int defStyle) :
            base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        /// <summary>
        /// Used when wrapping an existing Java peer. Initialize is not called, so the child fields
        /// stay null; the null checks in OnLayout and RefreshZoomFactorView allow for that.
        /// </summary>
        protected ZoomLevelView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Releases the child wrappers after the base. The Click handler is removed before the
        /// button is disposed, so the button no longer references this view.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                m_zoomFactor.Dispose();
                m_zoomFactor = null;

                m_cancelDigitalZoomButton.Click -= OnCancelDigitalZoomButtonClick;
                m_cancelDigitalZoomButton.Dispose();
                m_cancelDigitalZoomButton = null;
                
                if(m_cancelDigitalZoomButtonTouchDelegate != null)
                {
                    m_cancelDigitalZoomButtonTouchDelegate.Dispose();
                }
            }
        }
        
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);

            TextView zoomFactorView = m_zoomFactor;
            if (zoomFactorView != null)
            {
                int childWidth = zoomFactorView.Width;
                // The label is placed at 9/24 of the spare width: a 480-wide parent and a 96-wide
                // label leave 384, so Left is 144. If the label is as wide as the parent or wider,
                // it starts at 0.
                int left = (r - l) - childWidth;
                if (left > 0)
                {
                    zoomFactorView.Left = left * 9 / 24;
                }
                else
                {
                    zoomFactorView.Left = 0;
                }
                zoomFactorView.Right = zoomFactorView.Left + childWidth;

                int childHeight = zoomFactorView.Height;
                // Vertically the label goes at 5/12 of the spare height: a 400-tall parent and a
                // 40-tall label leave 360, giving Top 150.
                int top = (b - t) - childHeight;
                if (top > 0)
                {
                    zoomFactorView.Top = top * 5 / 12;
                }
                else
                {
                    zoomFactorView.Top = 0;
                }
                zoomFactorView.Bottom = zoomFactorView.Top + childHeight;

            }
            
            ImageButton cancelDigitalZoomButton = m_cancelDigitalZoomButton;
            if(cancelDigitalZoomButton != null)
            {
                // The button is a square whose side is a quarter of the parent's width, pinned to
                // the top-right corner: a 480-wide parent gives a 120 by 120 button starting at x
                // 360.
                int parentWidth = (r - l);
                int parentCenterButtonWidth = parentWidth / 4;
                cancelDigitalZoomButton.Left = parentWidth - parentCenterButtonWidth;
                cancelDigitalZoomButton.Right = parentWidth;
                int parentHeight = (b - t);
                int parentCenterButtonHeight = parentCenterButtonWidth;
                cancelDigitalZoomButton.Top = 0;
                cancelDigitalZoomButton.Bottom = parentCenterButtonHeight;
                
                // The drawable is scaled to fit and centered inside that square through
                // ImageMatrix, keeping its aspect ratio.
                Rect drawableBounds = cancelDigitalZoomButton.Drawable.Bounds;
                RectF sourceBounds = new RectF(0, 0, drawableBounds.Width(), drawableBounds.Height());
                RectF destinationBounds = new RectF(0, 0, parentCenterButtonWidth, parentCenterButtonHeight);
                Matrix testMatrix = new Matrix();
                testMatrix.SetRectToRect(sourceBounds, destinationBounds, Matrix.ScaleToFit.Center);
                cancelDigitalZoomButton.ImageMatrix = testMatrix;

                // The touch delegate is created on the first layout only. Its rect runs from half
                // the width to the right edge and from the top to half the height, so touches
                // anywhere in that quarter reach the button. Later layouts keep this first rect
                // even if the size changes.
                if (m_cancelDigitalZoomButtonTouchDelegate == null)
                {
                    Rect hitRect = new Rect();
                    cancelDigitalZoomButton.GetHitRect(hitRect);
                    hitRect.Left = parentWidth/2;
                    hitRect.Bottom = parentHeight/2;
                    m_cancelDigitalZoomButtonTouchDelegate = new TouchDelegate(hitRect, cancelDigitalZoomButton);
                    View parentView = cancelDigitalZoomButton.Parent as View;
                    if (parentView != null)
                        parentView.TouchDelegate = m_cancelDigitalZoomButtonTouchDelegate;
                }
            }
        }

        private void OnCancelDigitalZoomButtonClick(object sender, EventArgs e)
        {
            // The handler is copied to a local before the null check, so an unsubscribe between
            // check and call cannot cause a null invocation.
            EventHandler handler = DigitalZoomCancelled;
            if(handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void Initialize(Context context)
        {
            // Starts at 1x so ZoomParams is non-null before any assignment; the label is not
            // refreshed here.
            m_zoomParams = new DigitalZoomArgs(1f, 0, 0, new Matrix());

            LayoutInflater inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            // Inflates with attachToRoot set to true, so the layout's children become children of
            // this view and FindViewById can find them.
            inflater.Inflate(Resource.Layout.zoomlevel, this, true);

            m_zoomFactor = FindViewById<TextView>(Resource.Id.ZoomFactor);
            m_cancelDigitalZoomButton = FindViewById<ImageButton>(Resource.Id.CancelDigitalZoomButton);
            m_cancelDigitalZoomButton.Click += OnCancelDigitalZoomButtonClick;
        }

        private void RefreshZoomFactorView()
        {
            var zoomFactorView = m_zoomFactor;
            if (zoomFactorView != null)
            {
                float factor = m_zoomParams.Magnification;
                // Below 3x one decimal is shown with "#.0": 1.5 gives "1.5x" and 1 gives "1.0x".
                // From 3x up, "#" rounds to a whole number, so 3.6 gives "4x". Both use the
                // current culture's decimal separator.
                if (factor < 3)
                {
                    zoomFactorView.Text = factor.ToString("#.0") + "x";
                }
                else
                {
                    zoomFactorView.Text = factor.ToString("#") + "x";
                }
            }
        }
    }

}
