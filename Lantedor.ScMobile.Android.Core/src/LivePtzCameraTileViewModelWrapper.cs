/*
 * Wraps a live camera tile view model for a PTZ camera, turning touch gestures and preset picks
 * into pan/tilt, zoom, center-and-click, home, flip and numbered-preset commands sent through the
 * wrapped LiveCameraTileViewModel. Each command path checks the enabled and privilege flags, then
 * claims the m_ptzCommandInProgress flag under m_ptzLock, so a second command arriving while one
 * runs is dropped. Listeners are notified on the UI thread before and after each command.
 * PtzControlsEnabled and PresetsPrivilegeGranted are recomputed on init, on privilege and state
 * changes, and whenever the in-progress flag changes. Failures are logged and shown as short
 * toasts using localized messages read once in the constructor.
 */
using System;
using System.Drawing;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.RestCommands;
using Lantedor.ScMobile.Core.RestCommands.Xml;
using Lantedor.ScMobile.Core.ViewModels;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Acts as the gesture listener for its own PtzGesturesDetector and as the preset command
    /// listener for its own PtzPresetsAdapterProvider, so both feed back into the methods below.
    /// </summary>
    public class LivePtzCameraTileViewModelWrapper : LiveCameraTileViewModelWrapper, ILivePtzCameraTileViewModelWrapper, IPtzGesturesListener, IPtzPresetsCommandListener
    {
        #region Events

        /// <summary>
        /// Every event is raised through NavigationProvider.ExecuteOnUIThread. The null check is
        /// repeated inside each queued lambda because a handler may be removed between the outer
        /// check and the moment the UI thread runs the call.
        /// </summary>
        public event PtzCommandCancelledDelegate PtzCommandCancelled;
        public event PtzCommandSentDelegate PtzCommandSent;
        public event PtzGestureInProgressDelegate PtzGestureInProgress;
        public event PtzPresetCommandSentDelegate PtzPresetCommandSent;
        public event SendingPtzCommandDelegate SendingPtzCommand;
        public event SendingPtzPresetCommandDelegate SendingPtzPresetCommand;

        #endregion

        #region Fields

        /// <summary>
        /// Toast texts are loaded from string resources once in the constructor and reused by every
        /// failure path.
        /// </summary>
        private readonly String m_messagePtzExecutionFailed;
        private readonly String m_messagePtzFailed;
        private readonly String m_messagePtzNotSupported;

        /// <summary>
        /// Guards the check-and-set of m_ptzCommandInProgress and the whole gesture-in-progress
        /// notification, so a gesture preview cannot interleave with a command claiming the flag.
        /// </summary>
        private readonly object m_ptzLock = new object();

        /// <summary>
        /// Makes the unsupported center-and-click warning appear in the log once per instance
        /// instead of on every tap.
        /// </summary>
        private bool m_centerAndClickNotSupportedLogged;

        private bool m_presetsPrivilegeGranted;

        /// <summary>
        /// Set to true while a gesture command or preset command runs, and cleared in the finally
        /// block of the method that set it. Always changed through SetPtzCommandInProgress so the
        /// enabled flag follows.
        /// </summary>
        private bool m_ptzCommandInProgress;
        private bool m_ptzControlsEnabled;

        #endregion

        /// <summary>
        /// NavigationProvider.CurrentContext must already be usable here, since the toast strings
        /// are read from it. The gesture detector and the presets provider both receive this
        /// instance as their listener.
        /// </summary>
        public LivePtzCameraTileViewModelWrapper(
            INavigationProvider navigationProvider,
            CameraSelectionProperties cameraSelectionProperty, IMessageBus requestBus)
            : base(navigationProvider, cameraSelectionProperty, requestBus)
        {
            StopPtzModeCommand = new ViewCommand(OnStopPtzModeCommand);
            SaveSnapshotCommand = new ViewCommand(OnSaveSnapshotCommand);
            PtzGesturesDetector = new PtzGesturesDetector(this);
            PtzPresetsAdapterProvider = new PtzPresetsAdapterProvider(this);
            m_messagePtzNotSupported = NavigationProvider.CurrentContext.GetString(Resource.String.MessagePtzCenterAndClickNotSupported);
            m_messagePtzExecutionFailed = NavigationProvider.CurrentContext.GetString(Resource.String.MessagePtzCommandExecutionFailed);
            m_messagePtzFailed = NavigationProvider.CurrentContext.GetString(Resource.String.MessagePtzCommandFailed);
        }

        #region Properties

        /// <summary>
        /// Recomputed from the model's Privileges.CanUsePresets in
        /// UpdatePtzControlsEnabledProperty, and false when the model or its privileges are null.
        /// </summary>
        public bool PresetsPrivilegeGranted
        {
            get { return m_presetsPrivilegeGranted; }
            private set
            {
                m_presetsPrivilegeGranted = value;
                RaisePropertyChanged("PresetsPrivilegeGranted");
            }
        }

        /// <summary>
        /// True only while the tile state is Streaming and no PTZ command is in progress, for
        /// example Streaming with a running command gives false.
        /// </summary>
        public bool PtzControlsEnabled
        {
            get { return m_ptzControlsEnabled; }
            private set
            {
                m_ptzControlsEnabled = value;
                RaisePropertyChanged("PtzControlsEnabled");
            }
        }

        public View.IOnTouchListener PtzGesturesDetector { get; private set; }
        public IViewCommand SaveSnapshotCommand { get; private set; }
        public IPtzPresetsAdapterProvider PtzPresetsAdapterProvider { get; private set; }
        public IViewCommand StopPtzModeCommand { get; private set; }

        /// <summary>
        /// A direct cast, so a ViewModel of another type throws InvalidCastException, while a null
        /// ViewModel comes back as null.
        /// </summary>
        private LiveCameraTileViewModel InternalModel
        {
            get { return (LiveCameraTileViewModel)ViewModel; }
        }

        #endregion

        #region IDisposable Member Functions

        /// <summary>
        /// Managed members are disposed only when disposing is true, but the references are cleared
        /// in both cases before the base class finishes its own disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    PtzGesturesDetector?.Dispose();
                    if (PtzPresetsAdapterProvider != null)
                    {
                        PtzPresetsAdapterProvider.Dispose();
                    }
                }

                PtzGesturesDetector = null;
                PtzPresetsAdapterProvider = null;
                base.Dispose(disposing);
            }
        }

        #endregion

        #region ILivePtzCameraTileViewModelWrapper Implementation

        /// <summary>
        /// Only forwards the cancel to PtzCommandCancelled subscribers on the UI thread. It neither
        /// sends a camera command nor touches the in-progress flag, and scheduling errors are
        /// logged rather than thrown.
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
                                                             if (PtzCommandCancelled != null)
                                                             {
                                                                 PtzCommandCancelled();
                                                             }
                                                         });
                }
            }
            catch (Exception ex)
            {
                Logger.TraceError("Failed to process Ptz Cancel : {0}", ex);
            }
        }

        /// <summary>
        /// Preview notification while a gesture is still moving. It is dropped silently when
        /// controls are disabled, the user lacks the basic PTZ privilege, or a command is running.
        /// The whole body runs under m_ptzLock, and scheduling exceptions are swallowed.
        /// </summary>
        public void OnPtzGestureInProgress(PtzGesture gestureType, Rectangle ptzSurface, ScreenPointerMovement finger1,
                                           ScreenPointerMovement finger2)
        {
            lock (m_ptzLock)
            {
                if (!PtzControlsEnabled)
                    return;
                if (!BasicPtzOperationsPrivilegeGranted)
                    return;
                if (m_ptzCommandInProgress)
                    return;
                Logger.TraceDebug("OnPtzGestureInProgress Processing {0}", gestureType.ToString("G"));

                try
                {
                    if (PtzGestureInProgress != null)
                    {
                        NavigationProvider.ExecuteOnUIThread(() =>
                                                             {
                                                                 if (PtzGestureInProgress != null)
                                                                 {
                                                                     PtzGestureInProgress(gestureType, ptzSurface,
                                                                          finger1, finger2);
                                                                 }
                                                             });
                    }
                }
                catch
                {
                }
            }
        }

        #endregion

        /// <summary>
        /// The base handler runs first, then both flags are recomputed from the current state and
        /// privileges.
        /// </summary>
        protected override void OnPrivilegesChangedEvent(object sender, EventArgs args)
        {
            base.OnPrivilegesChangedEvent(sender, args);
            UpdatePtzControlsEnabledProperty();
        }

        /// <summary>
        /// Same order as the privilege handler: base processing, then the enabled and presets flags
        /// are recomputed.
        /// </summary>
        protected override void OnStateChangedEvent(object sender, StateChangedEventArgs eventArgs)
        {
            base.OnStateChangedEvent(sender, eventArgs);
            UpdatePtzControlsEnabledProperty();
        }

        /// <summary>
        /// The view model returned by DetachViewModel is handed, together with this wrapper, to
        /// subscribers of StopPtzModeEvent on the request bus.
        /// </summary>
        private void OnStopPtzModeCommand()
        {
            CameraTileViewModel cameraListViewModel = DetachViewModel();
            RequestBus.Publish(new StopPtzModeEvent(this, cameraListViewModel));
        }

        /// <summary>
        /// The enabled and privilege checks run without the lock, and the lock only guards claiming
        /// the in-progress flag. A center-and-click the camera does not support returns before the
        /// flag is claimed, so it never triggers the sent notification. Once the flag is claimed,
        /// the finally block always raises PtzCommandSent and releases it, even when the command
        /// fails or cmdType matches no case.
        /// </summary>
        public async Task OnPtzActionConfirmed(PtzCommand cmdType, Rectangle ptzSurface,
                                                    ScreenPointerMovement finger1, ScreenPointerMovement finger2)
        {
            Logger.TraceInformation("ExecutePtzCommand");

            if (!PtzControlsEnabled)
            {
                Logger.TraceInformation("ExecutePtzCommand, Command {0} discarded, camera is not streaming or is blocked", cmdType.ToString("G"));
                return;
            }

            if (!BasicPtzOperationsPrivilegeGranted)
            {
                Logger.TraceInformation("ExecutePtzCommand, Command {0} discarded, user does not have the basic ptz operations privilege", cmdType.ToString("G"));
                return;
            }

            Logger.TraceInformation("ExecutePtzCommand Camera is Streaming");

            // Checks the support flag before any network call. The warning is logged only the
            // first time.
            if (cmdType == PtzCommand.CenterAndClick && !InternalModel.PtzCenterAndClickSupported)
            {
                if (!m_centerAndClickNotSupportedLogged)
                {
                    Logger.TraceWarning("Center and Click command not supported. Cannot execute Ptz command.");
                    m_centerAndClickNotSupportedLogged = true;
                }

                return;
            }

            lock (m_ptzLock)
            {
                if (m_ptzCommandInProgress)
                {
                    Logger.TraceWarning("Cannot execute command, another Ptz command is running.");
                    return;
                }

                // Setting the flag also recomputes PtzControlsEnabled, which turns false while the
                // tile is streaming, so the UI disables the controls before the command is sent.
                SetPtzCommandInProgress(true);
            }

            Logger.TraceInformation("ExecutePtzCommand, Processing {0}", cmdType.ToString("G"));
            
            try
            {
                if (SendingPtzCommand != null)
                {
                    NavigationProvider.ExecuteOnUIThread(() =>
                                                         {
                                                             if (SendingPtzCommand != null)
                                                             {
                                                                 SendingPtzCommand(cmdType, ptzSurface, finger1, finger2);
                                                             }
                                                         });

                    // Blocks the calling thread for 750 ms after the notification is queued and
                    // before the command is sent. This pause happens before the first await and is
                    // skipped entirely when SendingPtzCommand has no subscribers.
                    System.Threading.Thread.Sleep(750);
                }

                // finger1 is read by every branch, while finger2 is optional and only logged when
                // present. The zoom branch is the one that passes it on.
                Logger.TraceInformation("ExecutePtzCommand, Finger1.X={0}, Finger1.Y={1}", finger1.StartPosition.X, finger1.StartPosition.Y);
                if (finger2 != null)
                    Logger.TraceInformation("ExecutePtzCommand, Finger2.X={0}, Finger2.Y={1}", finger2.StartPosition.X, finger2.StartPosition.Y);
                Logger.TraceInformation("ExecutePtzCommand, viewPositionX={0}, viewPositionY={1}, viewWidth={2}, viewHeight= {3}", ptzSurface.X, ptzSurface.Y, ptzSurface.Width, ptzSurface.Height);

                switch (cmdType)
                {
                    case PtzCommand.PanTilt:
                        await OnPtzPanTilt(ptzSurface, finger1);
                        break;
                    case PtzCommand.Zoom:
                        await OnPtzZoom(ptzSurface, finger1, finger2);
                        break;
                    case PtzCommand.CenterAndClick:
                        await OnPtzCenterAndClick(ptzSurface, finger1);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from scheduling or from a command task land here and get the generic
                // failure message. A command that returns an unsuccessful result is reported
                // inside its own method with the execution-failed message instead.
                Logger.TraceError("Failed to process Ptz Center and Click : {0}", ex);
                NavigationProvider.ExecuteOnUIThread(() => Toast.MakeText(NavigationProvider.CurrentContext, 
                    m_messagePtzFailed, ToastLength.Short).Show());
            }
            finally
            {
                // Exceptions from raising PtzCommandSent are swallowed so that the in-progress
                // flag below is always released.
                try
                {
                    if (PtzCommandSent != null)
                    {
                        NavigationProvider.ExecuteOnUIThread(() =>
                                                             {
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

                lock (m_ptzLock)
                {
                    SetPtzCommandInProgress(false);
                }
            }
        }

        /// <summary>
        /// Computes the initial enabled and presets flags once the base initialization is done.
        /// </summary>
        protected override void SpecializedInit()
        {
            base.SpecializedInit();
            UpdatePtzControlsEnabledProperty();
        }

        /// <summary>
        /// Converts the tap into coordinates relative to the PTZ surface before sending them with
        /// the surface size. For example, a surface at X=100, Y=50 of size 640x360, tapped at (420,
        /// 230), sends width 640, height 360 and click (320, 180), the surface center.
        /// </summary>
        private async Task OnPtzCenterAndClick(Rectangle ptzSurface, ScreenPointerMovement finger)
        {
            Logger.TraceInformation(
                "OnPtzCenterAndClick viewPositionX={0}, viewPositionY={1}, viewWidth={2}, viewHeight= {3}",
                ptzSurface.X,
                ptzSurface.Y, ptzSurface.Width, ptzSurface.Height);

            int clickPositionX = finger.StartPosition.X - ptzSurface.X;
            int clickPositionY = finger.StartPosition.Y - ptzSurface.Y;

            RestApiCommandResult<EmptyCommandResult> rc =
                        await
                            InternalModel.SendPtzCenterAndClickCommand(ptzSurface.Width,
                                                                       ptzSurface.Height,
                                                                       clickPositionX, clickPositionY);
            Logger.TraceInformation("OnPtzCenterAndClick , Command Succeeded={0}", rc.Succeeded);
            if (!rc.Succeeded)
            {
                Logger.TraceWarning("Ptz CenterAndClick command failed: {0}", rc.Error);

                // PtzCenterAndClickSupported is read after the command has returned, and it
                // decides which message is shown: the not-supported text or the general
                // execution-failed text.
                if (!InternalModel.PtzCenterAndClickSupported)
                {
                    NavigationProvider.ExecuteOnUIThread(() =>
                                                         Toast.MakeText(NavigationProvider.CurrentContext,
                                                                        m_messagePtzNotSupported,
                                                                        ToastLength.Short).Show());
                }
                else
                {
                    NavigationProvider.ExecuteOnUIThread(() =>
                                                         Toast.MakeText(NavigationProvider.CurrentContext,
                                                                        m_messagePtzExecutionFailed,
                                                                        ToastLength.Short).Show());
                }
            }
        }

        /// <summary>
        /// PtzMathUtils.GetPanTiltSpeed derives both speeds from the finger movement on the
        /// surface. Item1 is sent as the pan speed and Item2 as the tilt speed.
        /// </summary>
        private async Task OnPtzPanTilt(Rectangle ptzSurface, ScreenPointerMovement finger)
        {
            Logger.TraceInformation(
                " OnPtzPanTilt viewPositionX={0}, viewPositionY={1}, viewWidth={2}, viewHeight= {3}", ptzSurface.X,
                ptzSurface.Y, ptzSurface.Width, ptzSurface.Height);

            Tuple<int, int> panTiltSpeeds = PtzMathUtils.GetPanTiltSpeed(ptzSurface, finger);
            int panSpeed = panTiltSpeeds.Item1;
            int tiltSpeed = panTiltSpeeds.Item2;

            Logger.TraceInformation(" OnPtzPanTilt PanSpeed={0}, TiltSpeed={1}", panSpeed, tiltSpeed);
            RestApiCommandResult<EmptyCommandResult> rc = await InternalModel.SendPtzPanTiltCommand(panSpeed, tiltSpeed);
            Logger.TraceInformation(" OnPtzPanTilt, Command Succeeded={0}", rc.Succeeded);
            if (!rc.Succeeded)
            {
                Logger.TraceWarning("OnPtzPanTilt command failed: {0}", rc.Error);

                NavigationProvider.ExecuteOnUIThread(() =>
                                                     Toast.MakeText(NavigationProvider.CurrentContext,
                                                                    m_messagePtzExecutionFailed,
                                                                    ToastLength.Short).Show());
            }
        }

        /// <summary>
        /// A single zoom speed is derived from both fingers' movement on the surface, so this is
        /// the only command that uses finger2.
        /// </summary>
        private async Task OnPtzZoom(Rectangle ptzSurface, ScreenPointerMovement finger1, ScreenPointerMovement finger2)
        {
            Logger.TraceInformation(
                " OnPtzZoom viewPositionX={0}, viewPositionY={1}, viewWidth={2}, viewHeight= {3}", ptzSurface.X,
                ptzSurface.Y, ptzSurface.Width, ptzSurface.Height);

            int speed = PtzMathUtils.GetZoomSpeed(ptzSurface, finger1, finger2);

            Logger.TraceInformation(" OnPtzZoom ZoomSpeed={0}", speed);
            RestApiCommandResult<EmptyCommandResult> rc = await InternalModel.SendPtzZoomCommand(speed);
            Logger.TraceInformation("OnPtzZoom, Command Succeeded={0}", rc.Succeeded);
            if (!rc.Succeeded)
            {
                Logger.TraceWarning("OnPtzZoom command failed: {0}", rc.Error);

                NavigationProvider.ExecuteOnUIThread(() =>
                                                     Toast.MakeText(NavigationProvider.CurrentContext,
                                                                    m_messagePtzExecutionFailed,
                                                                    ToastLength.Short).Show());
            }
        }

        /// <summary>
        /// Follows the same claim, notify, send and release pattern as OnPtzActionConfirmed,
        /// including the 750 ms pause. It checks PresetsPrivilegeGranted instead of the basic PTZ
        /// privilege.
        /// </summary>
        public async Task OnPtzPresetClicked(PtzPreset selectedPreset)
        {
            Logger.TraceInformation("Ptz Preset clicked: {0}", selectedPreset.ToString("G"));

            if (!PtzControlsEnabled)
            {
                Logger.TraceInformation("OnPtzPresetClicked, PTZ Preset Command {0} discarded, camera is not streaming or is blocked", selectedPreset.ToString("G"));
                return;
            }
            if (!PresetsPrivilegeGranted)
            {
                Logger.TraceInformation("OnPtzPresetClicked, PTZ Preset Command {0} discarded, user does not have the ptz presets privilege", selectedPreset.ToString("G"));
                return;
            }

            Logger.TraceInformation("OnPtzPresetClicked Camera is Streaming");

            lock (m_ptzLock)
            {
                if (m_ptzCommandInProgress)
                {
                    Logger.TraceWarning("Cannot execute ptz preset command, another Ptz command is running.");
                    return;
                }

                SetPtzCommandInProgress(true);
            }

            Logger.TraceInformation("OnPtzPresetClicked, Processing {0}", selectedPreset.ToString("G"));

            try
            {
                if(SendingPtzPresetCommand != null)
                {
                    NavigationProvider.ExecuteOnUIThread(() =>
                                                         {
                                                             if (SendingPtzPresetCommand != null)
                                                             {
                                                                 SendingPtzPresetCommand(selectedPreset);
                                                             }
                                                         });

                    System.Threading.Thread.Sleep(750);
                }

                RestApiCommandResult<EmptyCommandResult> rc;

                // Home and Flip use dedicated commands. Any other value is sent as its underlying
                // integer, so a preset whose value is 3 sends preset number 3.
                switch (selectedPreset)
                {
                    case PtzPreset.Home:
                        rc = await InternalModel.SendPtzHomeCommand();
                        break;
                    case PtzPreset.Flip:
                        rc = await InternalModel.SendPtzFlipCommand();
                        break;
                    default:
                        {
                            int presetnumber = (int)selectedPreset;

                            rc = await InternalModel.SendPtzPresetCommand(presetnumber);
                        }
                        break;
                }

                Logger.TraceInformation(" OnPtzPresetClicked, Command Succeeded={0}", rc.Succeeded);
                if (!rc.Succeeded)
                {
                    Logger.TraceWarning("OnPtzPresetClicked command failed: {0}", rc.Error);

                    // A non-HTTP API error with ErrorCode 1000 shows the server's own message, but
                    // only for Flip; for other presets that case is silent. Any other API error
                    // code, an HTTP error, or a different exception type shows the
                    // execution-failed message.
                    RestApiResponseException apiError = rc.Error as RestApiResponseException;

                    if (apiError != null && apiError.IsHttpError == false)
                    {
                        if (apiError.ErrorCode == 1000)
                        {
                            if (selectedPreset == PtzPreset.Flip)
                            {
                                NavigationProvider.ExecuteOnUIThread(() =>
                                    Toast.MakeText(NavigationProvider.CurrentContext, 
                                    apiError.Message, 
                                    ToastLength.Short).Show());
                            }
                        }
                        else
                        {
                            NavigationProvider.ExecuteOnUIThread(() =>
                                                                 Toast.MakeText(NavigationProvider.CurrentContext,
                                                                                m_messagePtzExecutionFailed,
                                                                                ToastLength.Short).Show());
                        }
                    }
                    else
                    {
                        NavigationProvider.ExecuteOnUIThread(() =>
                                                             Toast.MakeText(NavigationProvider.CurrentContext,
                                                                            m_messagePtzExecutionFailed,
                                                                            ToastLength.Short).Show());
                    }
                }
            }
            catch (Exception ex)
            {
                // Thrown exceptions get the generic failure message, as in OnPtzActionConfirmed,
                // while unsuccessful results are handled above.
                Logger.TraceError("Failed to process Ptz Center and Click : {0}", ex);
                NavigationProvider.ExecuteOnUIThread(() =>
                                                     Toast.MakeText(NavigationProvider.CurrentContext,
                                                                    m_messagePtzFailed, ToastLength.Short).Show());
            }
            finally
            {
                // Notification errors are swallowed so the in-progress flag is always cleared
                // below, which re-enables the controls.
                try
                {
                    if (PtzPresetCommandSent != null)
                    {
                        NavigationProvider.ExecuteOnUIThread(() =>
                                                             {
                                                                 if (PtzPresetCommandSent != null)
                                                                 {
                                                                     PtzPresetCommandSent(selectedPreset);
                                                                 }
                                                             });
                    }
                }
                catch
                {
                }

                lock (m_ptzLock)
                {
                    SetPtzCommandInProgress(false);
                }
            }
        }

        /// <summary>
        /// Every caller holds m_ptzLock, so the PropertyChanged notifications raised by the
        /// recompute happen inside the lock, on whatever thread the caller runs.
        /// </summary>
        private void SetPtzCommandInProgress(bool newValue)
        {
            m_ptzCommandInProgress = newValue;
            UpdatePtzControlsEnabledProperty();
        }

        /// <summary>
        /// PtzControlsEnabled depends on the streaming state and the in-progress flag.
        /// PresetsPrivilegeGranted is read from the model's privileges regardless of streaming,
        /// falling back to false at each null.
        /// </summary>
        private void UpdatePtzControlsEnabledProperty()
        {
            if (StateType == CameraTileStateType.Streaming)
            {
                PtzControlsEnabled = !m_ptzCommandInProgress;
            }
            else
            {
                PtzControlsEnabled = false;
            }

            bool presetsPrivilegeGranted = false;
            LiveCameraTileViewModel model = InternalModel;
            if (model != null)
            {
                CameraInfoCommandResult privileges = model.Privileges;
                if (privileges != null)
                {
                    presetsPrivilegeGranted = privileges.CanUsePresets;
                }
            }

            PresetsPrivilegeGranted = presetsPrivilegeGranted;
        }

        /// <summary>
        /// Explicit interface implementation that routes ITileViewModelWrapper.ClearBindingSet to
        /// the base class method.
        /// </summary>
        void ITileViewModelWrapper.ClearBindingSet()
        {
            base.ClearBindingSet();
        }
    }
}
