using System;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Lantedor.Mobile.Core.Diagnostics;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Routes gesture events to the current zoom state and raises events for the view. It starts in
    /// pass-through with no geometry.
    /// </summary>
    public class DigitalZoomStateMachine : IDigitalZoomGesturesListener
    {
        private DigitalZoomStateBase m_state;

        public DigitalZoomArgs CurrentTransformationParams
        {
            get { return m_state.CurrentTransformationParams; }
        }

        public event EventHandler SingleTap;
        public event EventHandler<DigitalZoomArgs> ZoomChanged;

        public DigitalZoomStateMachine()
        {
            GotoStatePassThru(null, null);
        }

        public void OnMagnificationChanged(float deltaZoom)
        {
            m_state?.OnMagnificationChanged(deltaZoom);
        }

        public void OnMagnificationStart(float centerX, float centerY)
        {
            m_state?.OnMagnificationStart(centerX, centerY);
        }

        public void OnPositionChanged(float deltaTop, float deltaLeft)
        {
            m_state?.OnPositionChanged(deltaTop, deltaLeft);
        }

        public void OnSingleTap()
        {
            var listener = SingleTap;
            if (listener != null)
            {
                listener(this, EventArgs.Empty);
            }
        }

        public void OnZoomCanceled()
        {
            m_state?.OnZoomCanceled();
        }

        public void Initialize(DigitalZoomState initData)
        {
            // An identity matrix means no zoom was saved, so the machine starts in pass-through.
            // The initData argument must not be null.
            if (initData.DigitalZoomMatrix.IsIdentity)
            {
                GotoStatePassThru(null, null);
            }
            else
            {
                GotoStateZoom(initData);
            }
        }

        public void SetDigitalZoomViewParams(RectF fullFrameSourceRect, RectF viewDestinationRect)
        {
            m_state?.SetDigitalZoomViewParams(fullFrameSourceRect, viewDestinationRect);
        }

        internal void FireZoomChanged(DigitalZoomArgs newZoomParams)
        {
            var listener = ZoomChanged;
            if (listener != null)
            {
                // Errors thrown by subscribers are logged and swallowed, so a faulty handler
                // cannot break the gesture handling.
                try
                {
                    listener(this, newZoomParams);
                }
                catch (Exception e)
                {
                    Logger.TraceError(e);
                }
            }
        }

        /// <summary>
        /// The new state is built before the old one is left, and EnterState runs only after
        /// m_state is set. This way any event fired on entry already sees the new current state.
        /// </summary>
        internal void GotoStatePassThru(RectF fullFrameSourceRect, RectF viewDestinationRect)
        {
            var oldState = m_state;
            var newState = new DigitalZoomStatePassThru(this, fullFrameSourceRect, viewDestinationRect);
            oldState?.LeaveState();
            m_state = newState;
            newState.EnterState();
        }

        internal void GotoStateZoom(RectF fullFrameSourceRect, RectF viewDestinationRect, float centerX, float centerY)
        {
            var oldState = m_state;
            var newState = new DigitalZoomStateZoom(this, fullFrameSourceRect, viewDestinationRect, centerX, centerY);
            oldState?.LeaveState();
            m_state = newState;
            newState.EnterState();
        }

        private void GotoStateZoom(DigitalZoomState initData)
        {
            var oldState = m_state;
            var newState = new DigitalZoomStateZoom(this, initData);
            oldState?.LeaveState();
            m_state = newState;
            newState.EnterState();
        }
    }
}
