using Android.Graphics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Core.Tracking;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Base class for the states of the zoom state machine. The rectangles may be null until view
    /// parameters are set.
    /// </summary>
    abstract class DigitalZoomStateBase
    {
        protected RectF m_fullFrameSourceRect;
        protected RectF m_viewDestinationRect;
        private DigitalZoomStateMachine m_parent;

        [Lantedor.Mobile.Core.IoC.Dependency]
        protected IScMobileTracker Tracker { get; set; }

        public DigitalZoomStateBase(DigitalZoomStateMachine parent, RectF fullFrameSourceRect, RectF viewDestinationRect)
        {
            // Resolves the dependencies before anything else, so Tracker is available to
            // GotoStateZoom.
            this.ResolveAllDependencies();
            m_parent = parent;
            m_fullFrameSourceRect = fullFrameSourceRect;
            m_viewDestinationRect = viewDestinationRect;
        }

        public abstract DigitalZoomArgs CurrentTransformationParams { get; }
        public abstract void OnMagnificationChanged(float deltaZoom);
        public abstract void OnMagnificationStart(float relativeZoomFocusX, float relativeZoomFocusY);
        public abstract void OnPositionChanged(float deltaTop, float deltaLeft);
        public abstract void OnZoomCanceled();
        public abstract void EnterState();
        public abstract void LeaveState();

        public virtual void SetDigitalZoomViewParams(RectF fullFrameSourceRect, RectF viewDestinationRect)
        {
            m_fullFrameSourceRect = fullFrameSourceRect;
            m_viewDestinationRect = viewDestinationRect;
        }

        protected void FireZoomChanged(DigitalZoomArgs newZoomParams)
        {
            m_parent.FireZoomChanged(newZoomParams);
        }

        /// <summary>
        /// Each transition passes on the current rectangles, so the new state keeps the same frame
        /// and view geometry.
        /// </summary>
        protected void GotoStatePassThru()
        {
            m_parent.GotoStatePassThru(m_fullFrameSourceRect, m_viewDestinationRect);
        }

        protected void GotoStateZoom(float centerX, float centerY)
        {
            Tracker.SendDigitalZoomActivationEvent();
            m_parent.GotoStateZoom(m_fullFrameSourceRect, m_viewDestinationRect, centerX, centerY);
        }
    }
}
