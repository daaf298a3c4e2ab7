using System;
using Android.Graphics;
using Android.Widget;
using Lantedor.Mobile.Core.Android;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.RestCommands.Xml;
using System.Threading.Tasks;

using CameraTileStateType = Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States.CameraTileStateType;

namespace Lantedor.Sollarel.Android.Core
{
    /// <summary>
    /// Behaviors for a view model that have to do with the context of an activity
    /// (for example, managing layout state on an Android context).
    /// </summary>
    public interface ITileViewModelWrapper :  IDisposable
    {
        #region Members for digital zoom

        /// <summary>
        /// Gets the digital zoom parameters. This interface gives no setter for them; zoom state
        /// comes in through InitializeDigitalZoom, SetCurrentViewSize and SetDigitalZoomViewParams.
        /// </summary>
        DigitalZoomArgs DigitalZoomParams { get; }

        /// <summary>
        /// Occurs when a single tap is detected while in digital zoom.
        /// </summary>
        event EventHandler DigitalZoomSingleTap;

        /// <summary>
        /// Initializes the view model wrapper with the specified digital zoom state data.
        /// </summary>
        void InitializeDigitalZoom(DigitalZoomState initData);

        /// <summary>
        /// Sets the current size of the view that owns the current instance.
        /// </summary>
        void SetCurrentViewSize(int width, int height);

        #endregion

        /// <summary>
        /// Gets a value indicating the type of the current state of the entity this tile is visualizing.
        /// </summary>
        CameraTileStateType StateType { get; }

        /// <summary>
        /// Command that will clean up the tile by stopping all the subparts operating in this tile like PTZ, playback.
        /// </summary>
        IViewCommand ClearTileCommand { get; }

        /// <summary>
        /// A command that will start the Digital Zoom
        /// </summary>
        IViewCommand StartDigitalZoomCommand { get; }

        /// <summary>
        /// A command that will leave the digital zoom
        /// </summary>
        IViewCommand LeaveDigitalZoomCommand { get; }

        /// <summary>
        /// Gets the entity this view model wraps if any, null otherwise. Used only if
        /// <see cref="StateType" /> is <see cref="CameraTileStateType.DisplayingStream" />.
        /// </summary>
        IEntity Entity { get; }


        /// <summary>
        /// Gets the title to show for this view model in a popup window. 
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Gets a value indicating whether this instance has been disposed.
        /// </summary>
        bool Disposed { get; }

        /// <summary>
        /// Gets the navigation provider of this virtual view model.
        /// </summary>
        INavigationProvider NavigationProvider { get; }

        /// <summary>
        /// Determines if camera is operated in full screen mode or not.
        /// </summary>
        bool FullScreen { get; set; }

        /// <summary>
        /// Determines if camera is currently operated in digital zoom mode.
        /// </summary>
        bool DigitalZoom { get; set; }

        /// <summary>
        /// Gets whether entity's video feed is currently active or not.
        /// </summary>
        bool IsLive { get; }

        /// <summary>
        /// Command that will save a still image of what it's currently on screen
        /// </summary>
        IViewCommand SaveSnapshotCommand { get; }
        
        /// <summary>
        /// Request bus to send requests to the server
        /// </summary>
        IMessageBus RequestBus { get; }

        /// <summary>
        /// Parameters of camera used for matching againts camera capabilities. 
        /// Camera proparties can be updated by replacing this property with updated entity.
        /// </summary>
        CameraSelectionProperties CameraSelectionProperty { get; }

        /// <summary>
        /// Stops all active video feed subscriptions
        /// </summary>
        void Stop();

        /// <summary>
        /// Resumes all video feed subscriptions
        /// </summary>
        void Resume();

        /// <summary>
        /// Clears all the bindings.
        /// </summary>
        void ClearBindingSet();

        /// <summary>
        /// Creates and initializes a new binding set.
        /// </summary>
        IBindingSet<T> CreateBindingSet<T>()
            where T : CameraTileViewModelWrapper;

        /// <summary>
        /// Returns digital zoom gestures detector
        /// </summary>
        IDigitalZoomTouchListener DigitalZoomGesturesDetector { get; }

        /// <summary>
        /// Sets the rectangle taken from the full frame and the rectangle it is drawn into on the
        /// view. RectF holds float left, top, right and bottom edges, so a whole 1920x1080 frame
        /// shown in a 960x540 view is (0, 0, 1920, 1080) mapped to (0, 0, 960, 540).
        /// </summary>
        void SetDigitalZoomViewParams(RectF fullFrameSourceRect, RectF viewDestinationRect);
        /// <summary>
        /// Updates the stream resolution asynchronously. Await the returned task, since an
        /// exception thrown inside it is only seen by code that observes the task.
        /// </summary>
        Task UpdateResolution();
    }
}
