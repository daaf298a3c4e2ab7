using System;
using Android.Graphics;
using Android.Util;

using Math = System.Math;
using SD = System.Drawing;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Holds an immutable snapshot of the zoom: magnification, pan offset in view pixels, and the
    /// matrix that draws the frame into the view.
    /// </summary>
    public class DigitalZoomArgs
    {
        public Matrix DigitalZoomMatrix { get; private set; }
        public float Magnification { get; private set; }
        public float TranslationXPixels { get; private set; }
        public float TranslationYPixels { get; private set; }

        public DigitalZoomArgs(float magnification, float translationXPixels, float translationYPixels, Matrix digitalZoomMatrix)
        {
            Magnification = magnification;
            TranslationXPixels = translationXPixels;
            TranslationYPixels = translationYPixels;
            DigitalZoomMatrix = digitalZoomMatrix;
        }

        /// <summary>
        /// Maps the visible view area back to a box in source-frame pixels. It returns null when
        /// either rectangle is missing, and a zero view or frame size gives a division by zero.
        /// </summary>
        public Rect CalculateZoomBox(Rect viewRect, Rect sourceFrameRect)
        {
            if (viewRect == null || sourceFrameRect == null)
            {
                return null;
            }

            // These are the view dimensions that stay visible at the current magnification. For
            // example, 1000 px at 2x leaves 500 px.
            var width = Convert.ToDouble(viewRect.Width()) / Magnification;
            var height = Convert.ToDouble(viewRect.Height()) / Magnification;

            // Calculate the aspect ratio for the full frame and the view
            var viewAspectRatio = Convert.ToDouble(viewRect.Width()) / viewRect.Height();
            var frameAspectRatio = Convert.ToDouble(sourceFrameRect.Width()) / sourceFrameRect.Height();

            double zoomBoxWidth;
            double zoomBoxHeight;
            // A view wider than the frame letterboxes the frame horizontally, so height fixes the
            // scale and the width is capped at the frame width.
            if (viewAspectRatio > frameAspectRatio)
            {
                // Calculate the zoom box with given the destination rectangle size
                var ratio = Convert.ToDouble(sourceFrameRect.Height()) / viewRect.Height();
                zoomBoxWidth = Math.Min(sourceFrameRect.Width(), width * ratio);
                zoomBoxHeight = height * ratio;
            }
            else
            {
                // Calculate the zoom box with given the destination rectangle size
                var ratio = Convert.ToDouble(sourceFrameRect.Width()) / viewRect.Width();
                zoomBoxWidth = width * ratio;
                zoomBoxHeight = Math.Min(sourceFrameRect.Height(), height * ratio);
            }

            // Calculate a box centered on the full frame
            var zoomBoxLeft = (sourceFrameRect.Width() - zoomBoxWidth) / 2;
            var zoomBoxTop = (sourceFrameRect.Height() - zoomBoxHeight) / 2;

            // Pan is converted from view pixels to frame pixels. For example, 100 px in a 1000 px
            // view over a 1920 px frame gives 192.
            var translationXFullFrame = TranslationXPixels / viewRect.Width() * sourceFrameRect.Width();
            var translationYFullFrame = TranslationYPixels / viewRect.Height() * sourceFrameRect.Height();

            // Both edges are clamped, so a large pan keeps the box inside the frame.
            zoomBoxLeft -= translationXFullFrame;
            zoomBoxLeft = Math.Min(zoomBoxLeft, sourceFrameRect.Width() - zoomBoxWidth);
            if (zoomBoxLeft < 0)
            {
                zoomBoxLeft = 0;
            }

            zoomBoxTop -= translationYFullFrame;
            zoomBoxTop = Math.Min(zoomBoxTop, sourceFrameRect.Height() - zoomBoxHeight);
            if (zoomBoxTop < 0)
            {
                zoomBoxTop = 0;
            }

            var left = Convert.ToInt32(zoomBoxLeft);
            var right = Math.Min(sourceFrameRect.Width(), left + Convert.ToInt32(zoomBoxWidth));
            var top = Convert.ToInt32(zoomBoxTop);
            var bottom = Math.Min(sourceFrameRect.Height(), top + Convert.ToInt32(zoomBoxHeight));

            return new Rect(left, top, right, bottom);
        }
    }
}
