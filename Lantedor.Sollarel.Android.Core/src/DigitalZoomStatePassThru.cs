/*
 * Zoom state with no magnification. The whole frame is fitted into the view, centered and with its
 * aspect kept, and pan and pinch-change gestures are ignored. A pinch start is the only gesture
 * that leaves this state, switching to the zoom state at the pinch focus. Entering the state and
 * every geometry update publish the fit matrix.
 */
using Android.Graphics;

namespace Lantedor.Sollarel.Android.Core
{
    class DigitalZoomStatePassThru : DigitalZoomStateBase
    {
        private DigitalZoomArgs m_zoomTransformationParam;

        public override DigitalZoomArgs CurrentTransformationParams
        {
            get { return m_zoomTransformationParam; }
        }

        public DigitalZoomStatePassThru(DigitalZoomStateMachine parent, RectF fullFrameSourceRect, RectF viewDestinationRect)
            : base(parent, fullFrameSourceRect, viewDestinationRect)
        {
            // Without both rectangles the matrix stays the identity, as happens when the machine
            // starts or restores an unzoomed state.
            if (fullFrameSourceRect != null && viewDestinationRect != null)
            {
                var zoomMatrix = new Matrix();
                // ScaleToFit.Center scales uniformly so the whole frame fits, centered. Example: a
                // 640x480 frame in a 1000x500 view is scaled by 500/480, leaving about 167 pixels
                // of margin on each side.
                zoomMatrix.SetRectToRect(fullFrameSourceRect, viewDestinationRect, Matrix.ScaleToFit.Center);
                m_zoomTransformationParam = new DigitalZoomArgs(1, 0, 0, zoomMatrix);

            }
            else
            {
                m_zoomTransformationParam = new DigitalZoomArgs(1, 0, 0, new Matrix());
            }
        }

        public override void OnMagnificationChanged(float deltaZoom)
        {
            // no-op start zooming
        }

        /// <summary>
        /// The zoom state is built from this state's stored rectangles, so pan and pinch continue
        /// from the current geometry.
        /// </summary>
        public override void OnMagnificationStart(float centerX, float centerY)
        {
            GotoStateZoom(centerX, centerY);
        }

        public override void OnPositionChanged(float deltaTop, float deltaLeft)
        {
            // no-op start panning
        }

        public override void OnZoomCanceled()
        {
        }

        public override void EnterState()
        {
            FireZoomChanged(m_zoomTransformationParam);
        }

        public override void LeaveState()
        {
        }

        /// <summary>
        /// Unlike the base, this rejects null rectangles with ArgumentNullException. It then
        /// rebuilds the fit matrix and publishes it, keeping magnification 1 and zero pan.
        /// </summary>
        public override void SetDigitalZoomViewParams(RectF fullFrameSourceRect, RectF viewDestinationRect)
        {
            if (fullFrameSourceRect == null)
            {
                throw new System.ArgumentNullException("fullFrameSourceRect");
            }

            if (viewDestinationRect == null)
            {
                throw new System.ArgumentNullException("viewDestinationRect");
            }

            base.SetDigitalZoomViewParams(fullFrameSourceRect, viewDestinationRect);
            var zoomMatrix = new Matrix();
            zoomMatrix.SetRectToRect(fullFrameSourceRect, viewDestinationRect, Matrix.ScaleToFit.Center);
            m_zoomTransformationParam = new DigitalZoomArgs(m_zoomTransformationParam.Magnification,
                                                            m_zoomTransformationParam.TranslationXPixels,
                                                            m_zoomTransformationParam.TranslationYPixels,
                                                            zoomMatrix);
            FireZoomChanged(m_zoomTransformationParam);
        }
    }
}
