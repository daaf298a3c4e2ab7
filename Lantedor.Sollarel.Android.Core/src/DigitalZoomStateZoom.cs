/*
 * Tracks the zoomed-in state of a digital zoom state machine. It holds the current magnification,
 * translation and resulting matrix, turns pinch and drag input into a new matrix and publishes it
 * through FireZoomChanged. Every change goes through the three-argument FireNewZoomMatrix. That
 * method rebuilds the matrix from scratch, maps the source frame's corners into view coordinates
 * and shifts the translation so a frame that overflows an axis leaves no gap at its edges.
 * Magnification and drag changes return early while either rect field is null. Canceling the zoom
 * hands control back to the pass-through state.
 */
using System;
using Android.Graphics;

namespace Lantedor.Sollarel.Android.Core
{
    internal class DigitalZoomStateZoom : DigitalZoomStateBase
    {
        /// <summary>
        /// Upper bound for magnification. OnMagnificationChanged clamps larger products to it, so
        /// 15x times a pinch ratio of 2 gives 20x rather than 30x.
        /// </summary>
        private const float MaxZoomLevel = 20f;

        /// <summary>
        /// Last published zoom state. Only its magnification and translations feed the next matrix
        /// build; its matrix is carried along, never modified.
        /// </summary>
        private DigitalZoomArgs m_zoomTransformationParam;
        private float m_zoomCenterX;
        private float m_zoomCenterY;
        
        public override DigitalZoomArgs CurrentTransformationParams
        {
            get
            {
                return m_zoomTransformationParam;
            }
        }

        /// <summary>
        /// Restores a zoom state from saved values. The base gets null rects, so position and
        /// magnification changes return early while the rect fields stay null, and the zoom center
        /// stays at zero.
        /// </summary>
        public DigitalZoomStateZoom(DigitalZoomStateMachine parent, DigitalZoomState initData) : base(parent, null, null)
        {
            m_zoomTransformationParam = new DigitalZoomArgs(initData.Magnification, initData.TranslationXPixels, initData.TranslationYPixels, initData.DigitalZoomMatrix);
        }

        public DigitalZoomStateZoom(DigitalZoomStateMachine parent, RectF fullFrameSourceRect, RectF viewDestinationRect, float centerX, float centerY)
            : base(parent, fullFrameSourceRect, viewDestinationRect)
        {
            m_zoomCenterX = centerX;
            m_zoomCenterY = centerY;

            // With both rects known, the starting matrix is the plain fit-and-center mapping at 1x
            // with no translation; otherwise an identity matrix is used.
            if(fullFrameSourceRect != null && viewDestinationRect != null)
            {
                Matrix cameraViewMatrix = new Matrix();
                cameraViewMatrix.SetRectToRect(fullFrameSourceRect, viewDestinationRect, Matrix.ScaleToFit.Center);

                m_zoomTransformationParam = new DigitalZoomArgs(1f, 0, 0, cameraViewMatrix);
            }
            else
            {
                m_zoomTransformationParam = new DigitalZoomArgs(1f, 0, 0, new Matrix());
            }
        }

        /// <summary>
        /// deltaZoom is a ratio applied to the current magnification, not an absolute level, so it
        /// must be positive: 4x with 1.5 yields 6x. A product below 1 resets both translations to
        /// zero and magnification to 1, so zooming out past 1x snaps back to the unzoomed view
        /// instead of shrinking the frame.
        /// </summary>
        public override void OnMagnificationChanged(float deltaZoom)
        {
            if (deltaZoom <= 0)
            {
                throw new ArgumentException(string.Format("Argument value must be > 0, current value: {0}", deltaZoom), "deltaZoom");
            }

            // Calculate new zoom value
            float newZoom = m_zoomTransformationParam.Magnification * deltaZoom;
            
            // If the new zoom value is higher than the maximum value, clamp it
            if (newZoom > MaxZoomLevel)
            {
                newZoom = MaxZoomLevel;
            }

            // Send new matrix 
            if(newZoom < 1)
            {
                FireNewZoomMatrix(0, 0, 1);
            }
            else
            {
                FireNewZoomMatrix(newZoom);
            }
        }

        public override void OnMagnificationStart(float centerX, float centerY)
        {
            m_zoomCenterX = centerX;
            m_zoomCenterY = centerY;
        }

        /// <summary>
        /// Parameters arrive as top then left. A drag is ignored on any axis where the whole frame
        /// already fits inside the view, meaning both mapped corners lie inside, because nothing on
        /// that axis is hidden to pan to.
        /// </summary>
        public override void OnPositionChanged(float deltaTop, float deltaLeft)
        {
            RectF fullFrameSourceRect = m_fullFrameSourceRect;
            if (fullFrameSourceRect == null)
            {
                return;
            }

            RectF viewDestinationRect = m_viewDestinationRect;
            if (viewDestinationRect == null)
            {
                return;
            }

            Matrix newMatrix;
            float[] testPoints;

            BuildNewMatrixAndTestPoints(m_zoomTransformationParam, fullFrameSourceRect, viewDestinationRect, out newMatrix, out testPoints);

            if (testPoints[0] > 0 && testPoints[2] < m_viewDestinationRect.Right)
            {
                deltaLeft = 0;
            }

            if (testPoints[1] > 0 && testPoints[3] < m_viewDestinationRect.Bottom)
            {
                deltaTop = 0;
            }

            // Calculate new values
            float newLeft = m_zoomTransformationParam.TranslationXPixels + (deltaLeft / m_zoomTransformationParam.Magnification);
            // Translation is applied before the scale about the view center, so a screen delta is
            // divided by the magnification: at 2x a 30-pixel drag adds 15 to the translation and
            // moves the image 30 pixels. FireNewZoomMatrix may still pull the result back to keep
            // edges covered.
            float newTop = m_zoomTransformationParam.TranslationYPixels + (deltaTop / m_zoomTransformationParam.Magnification);
            
            //Send new matrix
            FireNewZoomMatrix(newLeft, newTop);
        }

        /// <summary>
        /// Leaves zoom through GotoStatePassThru; the stored parameters are not reset here.
        /// </summary>
        public override void OnZoomCanceled()
        {
            GotoStatePassThru();
        }

        /// <summary>
        /// Publishes the current parameters once on entry, so listeners see the restored or initial
        /// zoom before any input arrives.
        /// </summary>
        public override void EnterState()
        {
            // Raise event zoom changed
            FireZoomChanged(m_zoomTransformationParam);
        }

        public override void LeaveState()
        {
        }

        /// <summary>
        /// After the base takes the new rects, the current magnification and translation are run
        /// through the full pipeline again. This rebuilds the matrix for the new view size and
        /// reapplies edge clamping against it.
        /// </summary>
        public override void SetDigitalZoomViewParams(RectF fullFrameSourceRect, RectF viewDestinationRect)
        {
            base.SetDigitalZoomViewParams(fullFrameSourceRect, viewDestinationRect);

            //Request UI Redraw
            float newZoom = m_zoomTransformationParam.Magnification;
            float newLeft = m_zoomTransformationParam.TranslationXPixels;
            float newTop = m_zoomTransformationParam.TranslationYPixels;
            FireNewZoomMatrix(newLeft, newTop, newZoom);
        }

        /// <summary>
        /// Builds the matrix in a fixed order: fit the source frame centered in the view, then
        /// translate, then scale about the view center. Translations are therefore in unzoomed view
        /// pixels and get multiplied by the magnification. It then maps the source's (0,0) and
        /// (Right, Bottom) corners, so testPoints holds the frame's on-screen left, top, right and
        /// bottom.
        /// </summary>
        private static void BuildNewMatrixAndTestPoints(DigitalZoomArgs currentZoomParams, RectF fullFrameSourceRect, RectF viewDestinationRect, out Matrix newMatrix, out float[] testPoints)
        {
            newMatrix = new Matrix();
            newMatrix.SetRectToRect(fullFrameSourceRect, viewDestinationRect, Matrix.ScaleToFit.Center);
            newMatrix.PostTranslate(currentZoomParams.TranslationXPixels, currentZoomParams.TranslationYPixels);
            newMatrix.PostScale(currentZoomParams.Magnification, currentZoomParams.Magnification, viewDestinationRect.CenterX(), viewDestinationRect.CenterY());

            // Transform test points to view coordinates
            testPoints = new float[] {
                0,0,
                fullFrameSourceRect.Right, fullFrameSourceRect.Bottom
            };
            newMatrix.MapPoints(testPoints);
        }

        /// <summary>
        /// These overloads fill in the unchanged part from the current state: this one keeps the
        /// magnification, the next keeps the translation.
        /// </summary>
        private void FireNewZoomMatrix(float newLeft, float newTop)
        {
            float newZoom = m_zoomTransformationParam.Magnification;

            FireNewZoomMatrix(newLeft, newTop, newZoom);
        }

        private void FireNewZoomMatrix(float newZoom)
        {
            float newLeft = m_zoomTransformationParam.TranslationXPixels;
            float newTop = m_zoomTransformationParam.TranslationYPixels;

            FireNewZoomMatrix(newLeft, newTop, newZoom);
        }

        /// <summary>
        /// Checks X first, then Y, and corrects an axis only when exactly one edge lies inside the
        /// view: the frame overflows on one side but leaves a gap on the other. Axes the frame
        /// fully covers or fully fits in are left alone. After a correction the points are
        /// remapped, so the Y check and the final matrix use the shifted translation.
        /// </summary>
        private void FireNewZoomMatrix(float newLeft, float newTop, float newZoom)
        {
            RectF fullFrameSourceRect = m_fullFrameSourceRect;
            if (fullFrameSourceRect == null)
            {
                return;
            }

            RectF viewDestinationRect = m_viewDestinationRect;
            if (viewDestinationRect == null)
            {
                return;
            }

            DigitalZoomArgs testParams = new DigitalZoomArgs(newZoom, newLeft, newTop, m_zoomTransformationParam.DigitalZoomMatrix);

            Matrix newMatrix;
            float[] testPoints;

            BuildNewMatrixAndTestPoints(testParams, fullFrameSourceRect, viewDestinationRect, out newMatrix, out testPoints);

            if (testPoints[0] <= 0 && testPoints[2] >= m_viewDestinationRect.Right)
            {
                //Do nothing
            }
            else if (testPoints[0] > 0 && testPoints[2] < m_viewDestinationRect.Right)
            {
                //DO nothing
            }
            else if (testPoints[0] > 0)
            {
                //Correct X
                float translationX = testPoints[0] / testParams.Magnification;
                // The gap in view pixels is divided by the magnification because translation is
                // scaled afterwards: at 2x, a left edge at 40 takes 20 off the translation and
                // lands at 0.
                testParams = new DigitalZoomArgs(testParams.Magnification, testParams.TranslationXPixels - translationX, testParams.TranslationYPixels, testParams.DigitalZoomMatrix);
                BuildNewMatrixAndTestPoints(testParams, fullFrameSourceRect, viewDestinationRect, out newMatrix, out testPoints);
            }
            else if (testPoints[2] < m_viewDestinationRect.Right)
            {
                //Correct X
                float translationX = (m_viewDestinationRect.Right - testPoints[2]) / testParams.Magnification;
                // Mirror case: the right edge stops short of the view's Right, so the translation
                // grows until that edge meets it.
                testParams = new DigitalZoomArgs(testParams.Magnification, testParams.TranslationXPixels + translationX, testParams.TranslationYPixels, testParams.DigitalZoomMatrix);
                BuildNewMatrixAndTestPoints(testParams, fullFrameSourceRect, viewDestinationRect, out newMatrix, out testPoints);
            }

            if (testPoints[1] <= 0 && testPoints[3] >= m_viewDestinationRect.Bottom)
            {
                //Do nothing
            }
            else if (testPoints[1] > 0 && testPoints[3] < m_viewDestinationRect.Bottom)
            {
                //DO nothing
            }
            else if (testPoints[1] > 0)
            {
                //Correct Y
                float translationY = testPoints[1] / testParams.Magnification;
                // Same correction vertically: a gap above the top edge is removed by decreasing
                // the Y translation.
                testParams = new DigitalZoomArgs(testParams.Magnification, testParams.TranslationXPixels, testParams.TranslationYPixels - translationY, testParams.DigitalZoomMatrix);
                BuildNewMatrixAndTestPoints(testParams, fullFrameSourceRect, viewDestinationRect, out newMatrix, out testPoints);
            }
            else if (testPoints[3] < m_viewDestinationRect.Bottom)
            {
                //Correct Y
                float translationY = (m_viewDestinationRect.Bottom - testPoints[3]) / testParams.Magnification;
                // A gap below the bottom edge is closed by increasing the Y translation.
                testParams = new DigitalZoomArgs(testParams.Magnification, testParams.TranslationXPixels, testParams.TranslationYPixels + translationY, testParams.DigitalZoomMatrix);
                BuildNewMatrixAndTestPoints(testParams, fullFrameSourceRect, viewDestinationRect, out newMatrix, out testPoints);
            }

            //Raise event of new matrix
            m_zoomTransformationParam = new DigitalZoomArgs(testParams.Magnification, testParams.TranslationXPixels, testParams.TranslationYPixels, newMatrix);
            // The stored state is replaced only here, with the corrected translation and the
            // matrix built from it, and then published. The early returns for missing rects leave
            // the state unchanged.
            FireZoomChanged(m_zoomTransformationParam);
        }
    }
}
