using System;
using System.Drawing;
using System.Threading.Tasks;

using Android.Views;
using Android.Widget;

using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile;
using Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States;

using Logger = Lantedor.Mobile.Core.Diagnostics.Logger;

namespace Lantedor.Sollarel.Android.Core
{
    /// <summary>
    /// Provides a PTZ camera specilized data bindings.
    /// </summary>
    public class LivePtzCameraTileViewModelWrapper : LiveCameraTileViewModelWrapper, ILivePtzCameraTileViewModelWrapper, IPtzGesturesListener
    {
        private readonly string m_messagePtzExecutionFailed;
        private readonly string m_messagePtzFailed;
        private readonly string m_messagePtzNotSupported;
        private readonly object m_ptzLock = new object();

        private bool m_centerAndClickNotSupportedLogged;
        private bool m_presetsPrivilegeGranted;
        private bool m_ptzCommandInProgress;
        private bool m_ptzControlsEnabled;

        /// <summary>
        /// A value indicating whether the PTZ Controls are enabled after a privilege change.
        /// </summary>
        public bool PtzControlsEnabled
        {
            get => m_ptzControlsEnabled;
            // The change notification is raised on every assignment, even when the value is
            // unchanged.
            private set
            {
                m_ptzControlsEnabled = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The ptz body view's gesture detector interface.
        /// </summary>
        public View.IOnTouchListener PtzGesturesDetector { get; private set; }

        /// <summary>
        /// Save the snapshot of the current frame.
        /// </summary>
        public IViewCommand SaveSnapshotCommand { get; private set; }

        /// <summary>
        /// Stop the PTZ mode
        /// </summary>
        public IViewCommand StopPtzModeCommand { get; private set; }

        /// <summary>
        /// Internal camera view model
        /// </summary>
        private LiveCameraTileViewModel InternalModel => (LiveCameraTileViewModel)ViewModel;
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LivePtzCameraTileViewModelWrapper" /> class.
        /// </summary>
        /// <param name="navigationProvider">The navigation provider.</param>
        /// <param name="cameraSelectionProperty">The camera selection property.</param>
        public LivePtzCameraTileViewModelWrapper(INavigationProvider navigationProvider, CameraSelectionProperties cameraSelectionProperty, IMessageBus requestBus)
            : base(navigationProvider, cameraSelectionProperty, requestBus)
        {
            StopPtzModeCommand = new ViewCommand(OnStopPtzModeCommand);
            SaveSnapshotCommand = new ViewCommand(OnSaveSnapshotCommand);

            // The detector receives this wrapper and reports gestures back into it.
            PtzGesturesDetector = new PtzGesturesDetector(this);

            // The messages are resolved once from the context current at construction, so later
            // toasts use these strings.
            m_messagePtzNotSupported = NavigationProvider.CurrentContext.GetString(Resource.String.MessagePtzCenterAndClickNotSupported);
            m_messagePtzExecutionFailed = NavigationProvider.CurrentContext.GetString(Resource.String.MessagePtzCommandExecutionFailed);
            m_messagePtzFailed = NavigationProvider.CurrentContext.GetString(Resource.String.MessagePtzCommandFailed);
        }

        /// <summary>
        /// Provide a way to execute code when the object is desposed
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // The guard keeps a repeated Dispose from disposing the detector twice or calling the
            // base again.
            if (!m_disposed)
            {
                if (disposing && PtzGesturesDetector != null)
                {
                    PtzGesturesDetector.Dispose();
                }

                // The reference is cleared even on the finalizer path, where the detector itself
                // is not disposed.
                PtzGesturesDetector = null;

                base.Dispose(disposing);
            }
        }
        #endregion
        #region Events
        /// <summary>
        /// Occurs when Ptz Comand is cancelled.
        /// </summary>
        public event PtzCommandCancelledDelegate PtzCommandCancelled;

        /// <summary>
        /// Occurs when Ptz Comand is executed.
        /// </summary>
        public event PtzCommandSentDelegate PtzCommandSent;

        /// <summary>
        /// Occurs when a touch gesture is detected and is in progress.
        /// </summary>
        public event PtzGestureInProgressDelegate PtzGestureInProgress;

        /// <summary>
        /// Occurs when Ptz Comand is about to be executed.
        /// </summary>
        public event SendingPtzCommandDelegate SendingPtzCommand;

        /// <summary>
        /// Handle cancel Ptz
        /// </summary>
        public void OnPtzCancel()
        {
            Logger.TraceInformation("OnPtzCancel");

            try
            {
                if (PtzCommandCancelled != null)
                {
                    NavigationProvider.ExecuteOnUIThread(() =>
                    {
                        // Checked again on the UI thread because the last handler may unsubscribe
                        // between scheduling and running.
                        if (PtzCommandCancelled != null)
                        {
                            PtzCommandCancelled();
                        }
                    });
                }
            }
            catch (Exception e)
            {
                Logger.TraceError("Failed to process Ptz Cancel : {0}", e);
            }
        }
        /// <summary>
        /// Raised when a user ptz gesture is detected and is in progress.
        /// </summary>
        public void OnPtzGestureInProgress(PtzGesture gestureType, Rectangle ptzSurface, ScreenPointerMovement finger1, ScreenPointerMovement finger2)
        {
            if (PtzControlsEnabled)
            {
                // Gesture feedback is dropped while a command runs. The flag is read here without
                // the lock, so a gesture racing the end of a command may be skipped.
                if (m_ptzCommandInProgress == true)
                {
                    return;
                }

                Logger.TraceDebug("OnPtzGestureInProgress Processing {0}", gestureType.ToString("G"));

                try
                {
                    if (PtzGestureInProgress != null)
                    {
                        NavigationProvider.ExecuteOnUIThread(() =>
                        {
                            // Checked again on the UI thread because the last handler may
                            // unsubscribe between scheduling and running.
                            if (PtzGestureInProgress != null)
                            {
                                PtzGestureInProgress(gestureType, ptzSurface, finger1, finger2);
                            }
                        });
                    }
                }
                catch
                {
                }
            }
        }

        /// <inheritdoc />
        protected override void OnPrivilegesChangedEvent(object sender, EventArgs args)
        {
            base.OnPrivilegesChangedEvent(sender, args);

            // A privilege change can change the enabled state, so it is recomputed after the base
            // has handled the change.
            UpdatePtzControlsEnabledProperty();
        }

        /// <inheritdoc />
        protected override void OnStateChangedEvent(object sender, StateChangedEventArgs eventArgs)
        {
            base.OnStateChangedEvent(sender, eventArgs);

            // A new tile state can start or stop streaming, so the enabled state is recomputed
            // after the base update.
            UpdatePtzControlsEnabledProperty();
        }

        private void OnStopPtzModeCommand()
        {
            // The view model is detached first, so the published event hands it over and this
            // wrapper no longer holds it.
            var detachedViewModel = DetachViewModel();
            RequestBus.Publish(new StopPtzModeEvent(this, detachedViewModel));
        }
        #endregion
        #region Methods

        /// <summary>
        /// Executes the specified ptz command through the CameraViewModel.
        /// </summary>
        /// <param name="cmdType">Type of the command type.</param>
        /// <param name="ptzSurface">The ptz surface, responsible for PTZ control, used for calculating the speed</param>
        /// <param name="finger1">The finger#1 start and end X,Y position on the ptz surface</param>
        /// <param name="finger2">The finger#2 start and end X,Y position on the ptz surface (null if single finger gesture)</param>
        public async Task OnPtzActionConfirmed(PtzCommand cmdType, Rectangle ptzSurface, ScreenPointerMovement finger1, ScreenPointerMovement finger2)
        {
            Logger.TraceInformation("ExecutePtzCommand");

            // A command is discarded when the tile is not streaming or another command holds the
            // controls. This is the same condition that the lock below checks precisely.
            if (PtzControlsEnabled == false)
            {
                Logger.TraceInformation("ExecutePtzCommand, Command {0} discarded, camera is not streaming or is blocked", cmdType.ToString("G"));
                return;
            }

            Logger.TraceInformation("ExecutePtzCommand Camera is Streaming");

            // This check comes before the lock, so an unsupported center request never sets the
            // in-progress flag or toggles the controls. It shows no toast.
            if (cmdType == PtzCommand.CenterAndClick && InternalModel.PtzCenterAndClickSupported == false)
            {
                // The warning is written once per instance. Later rejected center requests return
                // silently.
                if (m_centerAndClickNotSupportedLogged == false)
                {
                    Logger.TraceWarning("Center and Click command not supported. Cannot execute Ptz command.");
                    m_centerAndClickNotSupportedLogged = true;
                }
                return;
            }

            // Check and set under one lock, so two gestures arriving together cannot both start a
            // command. Setting the flag also turns the controls off through
            // UpdatePtzControlsEnabledProperty.
            lock (m_ptzLock)
            {
                if (m_ptzCommandInProgress == true)
                {
                    Logger.TraceWarning("Cannot execute command, another Ptz command is running.");
                    return;
                }

                SetPtzCommandInProgress(true);
            }

            Logger.TraceInformation("ExecutePtzCommand, Processing {0}", cmdType.ToString("G"));


            try
            {
                // This pause happens only when someone listens to SendingPtzCommand. It comes
                // before the first await, so it holds the calling thread for 750 ms while the
                // in-progress flag stays set.
                if (SendingPtzCommand != null)
                {
                    NavigationProvider.ExecuteOnUIThread(() =>
                    {
                        // Checked again on the UI thread because the last handler may unsubscribe
                        // between scheduling and running.
                        if (SendingPtzCommand != null)
                        {
                            SendingPtzCommand(cmdType, ptzSurface, finger1, finger2);
                        }
                    });
                    // To let the UI time to render its change.
                    System.Threading.Thread.Sleep(750);
                }

                Logger.TraceInformation("ExecutePtzCommand, Finger1.X={0}, Finger1.Y={1}", finger1.StartPosition.X, finger1.StartPosition.Y);

                // finger2 is null for single-finger gestures.
                if (finger2 != null)
                {
                    Logger.TraceInformation("ExecutePtzCommand, Finger2.X={0}, Finger2.Y={1}", finger2.StartPosition.X, finger2.StartPosition.Y);
                }

                Logger.TraceInformation("ExecutePtzCommand, viewPositionX={0}, viewPositionY={1}, viewWidth={2}, viewHeight= {3}", ptzSurface.X, ptzSurface.Y, ptzSurface.Width, ptzSurface.Height);

                switch (cmdType)
                {
                    case PtzCommand.CenterAndClick:
                        {
                            await OnPtzCenterAndClick(ptzSurface, finger1);
                            break;
                        }
                    case PtzCommand.Zoom:
                        {
                            // Send a zoom command
                            await OnPtzZoom(ptzSurface, finger1, finger2);
                            break;
                        }
                    case PtzCommand.PanTilt:
                        {
                            // Send a pan/tilt command
                            await OnPtzPanTilt(ptzSurface, finger1);
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                // Exceptions from either command end here and show the general failure message. A
                // failed result inside the command shows the execution-failed message instead.
                Logger.TraceError("Failed to process Ptz Center and Click : {0}", e);
                NavigationProvider.ExecuteOnUIThread(() =>
                {
                    Toast.MakeText(NavigationProvider.CurrentContext, m_messagePtzFailed, ToastLength.Short).Show();
                });
            }
            finally
            {
                // PtzCommandSent is raised on success, failure and exception alike, so listeners
                // can undo what they did in SendingPtzCommand. Errors while scheduling it are
                // ignored so that the flag is still cleared.
                try
                {
                    if (PtzCommandSent != null)
                    {
                        NavigationProvider.ExecuteOnUIThread(() =>
                        {
                            // Checked again on the UI thread because the last handler may
                            // unsubscribe between scheduling and running.
                            if (PtzCommandSent != null)
                            {
                                PtzCommandSent(cmdType);
                            }
                        });
                    }
                }
                catch
                {
                }

                // This runs in finally, so the in-progress flag is cleared and the controls come
                // back on even after an exception. It runs after PtzCommandSent has been queued to
                // the UI thread.
                lock (m_ptzLock)
                {
                    SetPtzCommandInProgress(false);
                }
            }
        }

        /// <inheritdoc />
        protected override void SpecializedInit()
        {
            base.SpecializedInit();

            // This sets the initial enabled state once the base initialization has set up the tile
            // state.
            UpdatePtzControlsEnabledProperty();
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Executes a absolute PTZ command.
        /// </summary>
        /// <returns></returns>
        private async Task OnPtzCenterAndClick(Rectangle ptzSurface, ScreenPointerMovement finger)
        {
            Logger.TraceInformation("OnPtzCenterAndClick viewPositionX={0}, viewPositionY={1}, viewWidth={2}, viewHeight= {3}", ptzSurface.X, ptzSurface.Y, ptzSurface.Width, ptzSurface.Height);

            // The touch point is made relative to the surface's top-left corner. For example, a
            // start at (150,260) on a surface at (100,200) sends (50,60) together with the surface
            // size.
            int posX = finger.StartPosition.X - ptzSurface.X;
            int posY = finger.StartPosition.Y - ptzSurface.Y;

            var result = await InternalModel.SendPtzCenterAndClickCommand(ptzSurface.Width, ptzSurface.Height, posX, posY);

            Logger.TraceInformation("OnPtzCenterAndClick , Command Succeeded={0}", result.Succeeded);

            if (result.Succeeded == false)
            {
                Logger.TraceWarning("Ptz CenterAndClick command failed: {0}", result.Error);

                // When a failed result comes with the model reporting center-and-click as
                // unsupported, the not-supported message is shown instead of the generic failure.
                if (InternalModel.PtzCenterAndClickSupported == false)
                {
                    NavigationProvider.ExecuteOnUIThread(() =>
                    {
                        Toast.MakeText(NavigationProvider.CurrentContext, m_messagePtzNotSupported, ToastLength.Short).Show();
                    });

                    return;
                }

                NavigationProvider.ExecuteOnUIThread(() =>
                {
                    Toast.MakeText(NavigationProvider.CurrentContext, m_messagePtzExecutionFailed, ToastLength.Short).Show();
                });
            }
        }

        /// <summary>
        /// Executes a PTZ Pan Tilt command.
        /// </summary>
        /// <param name="ptzSurface">The ptz surface, responsible for PTZ control, used for calculating the speed</param>
        /// <param name="finger">The finger start and end X,Y position on the ptz surface</param>
        private async Task OnPtzPanTilt(Rectangle ptzSurface, ScreenPointerMovement finger)
        {
            Logger.TraceInformation(" OnPtzPanTilt viewPositionX={0}, viewPositionY={1}, viewWidth={2}, viewHeight= {3}", ptzSurface.X, ptzSurface.Y, ptzSurface.Width, ptzSurface.Height);

            // The result's Item1 is the pan speed and Item2 is the tilt speed, both derived from
            // the finger movement over the surface.
            var speed = PtzMathUtils.GetPanTiltSpeed(ptzSurface, finger);

            var panSpeed = speed.Item1;
            var tiltSpeed = speed.Item2;

            Logger.TraceInformation(" OnPtzPanTilt PanSpeed={0}, TiltSpeed={1}", panSpeed, tiltSpeed);

            var result = await InternalModel.SendPtzPanTiltCommand(panSpeed, tiltSpeed);

            Logger.TraceInformation(" OnPtzPanTilt, Command Succeeded={0}", result.Succeeded);

            if (result.Succeeded == false)
            {
                Logger.TraceWarning("OnPtzPanTilt command failed: {0}", result.Error);

                NavigationProvider.ExecuteOnUIThread(() =>
                {
                    Toast.MakeText(NavigationProvider.CurrentContext, m_messagePtzExecutionFailed, ToastLength.Short).Show();
                });
            }
        }

        /// <summary>
        /// Sends a relative zoom PTZ command
        /// </summary>
        /// <param name="ptzSurface">The ptz surface, responsible for PTZ control, used for calculating the speed</param>
        /// <param name="finger1">The finger#1 start and end X,Y position on the ptz surface</param>
        /// <param name="finger2">The finger#2 start and end X,Y position on the ptz surface (null if single finger gesture)</param>
        /// <returns></returns>
        private async Task OnPtzZoom(Rectangle ptzSurface, ScreenPointerMovement finger1, ScreenPointerMovement finger2)
        {
            Logger.TraceInformation(" OnPtzZoom viewPositionX={0}, viewPositionY={1}, viewWidth={2}, viewHeight= {3}", ptzSurface.X, ptzSurface.Y, ptzSurface.Width, ptzSurface.Height);

            // finger2 may be null for a single-finger gesture, and it is passed through unchanged.
            var zoomSpeed = PtzMathUtils.GetZoomSpeed(ptzSurface, finger1, finger2);

            Logger.TraceInformation(" OnPtzZoom ZoomSpeed={0}", zoomSpeed);

            var result = await InternalModel.SendPtzZoomCommand(zoomSpeed);

            Logger.TraceInformation("OnPtzZoom, Command Succeeded={0}", result.Succeeded);

            if (result.Succeeded == false)
            {
                Logger.TraceWarning("OnPtzZoom command failed: {0}", result.Error);

                NavigationProvider.ExecuteOnUIThread(() =>
                {
                    Toast.MakeText(NavigationProvider.CurrentContext, m_messagePtzExecutionFailed, ToastLength.Short).Show();
                });
            }
        }

        private void SetPtzCommandInProgress(bool newValue)
        {
            // The flag is set before the recompute, so the enabled value reflects the new flag.
            // Callers hold m_ptzLock around this.
            m_ptzCommandInProgress = newValue;

            UpdatePtzControlsEnabledProperty();
        }

        private void UpdatePtzControlsEnabledProperty()
        {
            if (StateType == CameraTileStateType.Streaming)
            {
                // The controls are enabled only while the tile is streaming and no command is in
                // flight. Any other state turns them off, whatever the flag holds.
                PtzControlsEnabled = !m_ptzCommandInProgress;
            }
            else
            {
                PtzControlsEnabled = false;
            }
        }
        #endregion

        /// <inheritdoc />
        void ITileViewModelWrapper.ClearBindingSet()
        {
            base.ClearBindingSet();
        }
    }
}
