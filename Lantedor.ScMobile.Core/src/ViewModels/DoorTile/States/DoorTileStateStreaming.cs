/*
 * Keeps a door tile in its Streaming step by waiting on a TaskCompletionSource until Complete or
 * Cancel ends it. OnStreaming creates the source and awaits it; Complete sets its result and
 * Cancel cancels it, both possibly from other threads, so the field is always read and written
 * under a lock. A successful completion or a cancellation moves the tile to Stopped, an exception
 * moves it to Error, and an error completion makes no transition here.
 */
using System;
using System.Threading.Tasks;

using Lantedor.Mobile.Core.Diagnostics;

namespace Lantedor.ScMobile.Core.ViewModels.DoorTile.States
{
    public class DoorTileStateStreaming : DoorTileStateBase
    {
        #region Instance Fields

        /// <summary>
        /// Replaced by each OnStreaming call, and null until the first one, so Cancel or Complete
        /// before that do nothing.
        /// </summary>
        protected TaskCompletionSource<bool> m_taskCompletionSrc;

        /// <summary>
        /// Guards only the field swap and the set calls; the await itself runs outside it.
        /// </summary>
        private readonly object m_lock = new object();

        #endregion

        #region Constructors

        public DoorTileStateStreaming()
            : base(DoorTileStateType.Streaming)
        {
        }

        #endregion

        #region Interface Implementations

        public override void Cancel()
        {
            lock (m_lock)
            {
                // TrySetCanceled does nothing if the source was already completed or cancelled.
                m_taskCompletionSrc?.TrySetCanceled();
            }
        }

        public override void Complete(Action preCompletedAction, bool isError = false)
        {
            try
            {
                // The action runs before the result is set, so its effects happen before
                // OnStreaming continues.
                preCompletedAction?.Invoke();

                lock (m_lock)
                {
                    // isError true sets false, so OnStreaming makes no transition itself.
                    // SetResult throws on an already completed source, and that exception is
                    // caught and logged below.
                    m_taskCompletionSrc?.SetResult(!isError);
                }
            }
            catch (Exception ex)
            {
                Logger.TraceError("DoorTileStateStreaming - Unexpected error during complete: {0}", ex);
            }
        }

        /// <summary>
        /// Streaming may restart, stop or fail, but cannot re-enter itself or go back to
        /// None.
        /// </summary>
        public override bool IsTransitionAllowed(DoorTileStateType state, IDoorTileContext context)
        {
            switch (state)
            {
                case DoorTileStateType.None:
                case DoorTileStateType.Streaming:
                    Logger.TraceWarning("State transition from {0} to {1} refused", StateType, state);
                    return false;

                case DoorTileStateType.Starting:
                case DoorTileStateType.Stopped:
                case DoorTileStateType.Error:
                    return true;

                default:
                    throw new ArgumentOutOfRangeException("state");
            }
        }

        public override async Task OnStreaming(IDoorTileContext context)
        {
            try
            {
                lock (m_lock)
                {
                    // A new source per call means a completion aimed at an earlier stream cannot
                    // end this one.
                    m_taskCompletionSrc = new TaskCompletionSource<bool>();
                }

                // ConfigureAwait(false) lets the state change below run on whatever thread
                // completed the source.
                var success = await m_taskCompletionSrc.Task.ConfigureAwait(false);

                if (success)
                {
                    context.SetNextState(DoorTileStateType.Stopped);
                }
            }
            catch (OperationCanceledException)
            {
                Logger.TraceDebug("DoorTileStateStreaming - Canceled");
                context.SetNextState(DoorTileStateType.Stopped);
            }
            catch (Exception ex)
            {
                // Any other exception, including one thrown by SetNextState above, sets
                // UnexpectedError.
                Logger.TraceError("DoorTileStateStreaming - Unexpected error during streaming: {0}", ex);
                context.SetErrorState(DoorTileFailureReason.UnexpectedError);
            }
        }

        #endregion
    }
}
