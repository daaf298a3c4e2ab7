using System;
using System.Windows;
using Lantedor.Mobile.Common.Ccr;

namespace Lantedor.Mobile.Common.Messages
{
    /// <summary>The kinds of PTZ commands.</summary>
    public enum PtzCommandType
    {
        StartPanTilt,
        StopPanTilt,
        StartZoom,
        StopZoom,
        SelectPreset,
        PtzActivateTourByIndex,
        AutoZoom,
        Center,
        CenterAndZoom,
        GoHome,
        Flip,
        ControlPtzCoordinates,
        SetPtzCoordinates,
        Preset = SelectPreset,
        Pattern = PtzActivateTourByIndex
    }

    /// <summary>How the coordinates of a position command are given.</summary>
    public enum PtzCoordinatesType
    {
        Absolute,
        Relative
    }

    /// <summary>A PTZ command for a camera: its type and up to two values (preset number, speeds).</summary>
    [Serializable]
    public class PtzCommand
    {
        public static readonly PtzCommand FlipPtzCommand = new FlipPtzCommand();
        public static readonly PtzCommand GoHomePtzCommand = new GoHomePtzCommand();

        public PtzCommand(PtzCommandType ptzCommandType, int parameter1, int parameter2)
        {
            PtzCommandType = ptzCommandType;
            Parameter1 = parameter1;
            Parameter2 = parameter2;
        }

        public PtzCommandType PtzCommandType { get; private set; }
        public int Parameter1 { get; private set; }
        public int Parameter2 { get; private set; }
    }

    [Serializable]
    public sealed class FlipPtzCommand : PtzCommand
    {
        public FlipPtzCommand() : base(PtzCommandType.Flip, 0, 0) { }
    }

    [Serializable]
    public sealed class GoHomePtzCommand : PtzCommand
    {
        public GoHomePtzCommand() : base(PtzCommandType.GoHome, 0, 0) { }
    }

    [Serializable]
    public sealed class GoToPresetPtzCommand : PtzCommand
    {
        public GoToPresetPtzCommand(int preset) : base(PtzCommandType.SelectPreset, preset, 0) { }

        public int Preset
        {
            get { return Parameter1; }
        }
    }

    /// <summary>Zoom at a speed (−100 out … 100 in; 0 stops).</summary>
    [Serializable]
    public sealed class ZoomPtzCommand : PtzCommand
    {
        public ZoomPtzCommand(int speed) : base(PtzCommandType.StartZoom, speed, 0) { }

        public int Speed
        {
            get { return Parameter1; }
        }
    }

    /// <summary>Pan and tilt at speeds (−100 … 100; 0 stops).</summary>
    [Serializable]
    public sealed class PanTiltPtzCommand : PtzCommand
    {
        public PanTiltPtzCommand(int panSpeed, int tiltSpeed) : base(PtzCommandType.StartPanTilt, panSpeed, tiltSpeed) { }

        public int PanSpeed
        {
            get { return Parameter1; }
        }

        public int TiltSpeed
        {
            get { return Parameter2; }
        }
    }

    /// <summary>Centers the camera on a rectangle of the picture and zooms to it.</summary>
    [Serializable]
    public sealed class CenterAndZoomPtzCommand : PtzCommand
    {
        public CenterAndZoomPtzCommand(Rect zoomRect, Size parentSize) : base(PtzCommandType.CenterAndZoom, 0, 0)
        {
            ZoomRect = zoomRect;
            ParentSize = parentSize;
        }

        /// <summary>The rectangle in the picture as the client shows it.</summary>
        public Rect ZoomRect { get; private set; }

        /// <summary>The size of the picture as the client shows it.</summary>
        public Size ParentSize { get; private set; }
    }

    /// <summary>Moves the camera to a position.</summary>
    [Serializable]
    public sealed class SetPositionPtzCommand : PtzCommand
    {
        public SetPositionPtzCommand(PtzCoordinatesType positionType, double pan, double tilt, double zoom) : base(PtzCommandType.SetPtzCoordinates, 0, 0)
        {
            PositionType = positionType;
            Pan = pan;
            Tilt = tilt;
            Zoom = zoom;
        }

        public PtzCoordinatesType PositionType { get; private set; }
        public double Pan { get; private set; }
        public double Tilt { get; private set; }
        public double Zoom { get; private set; }
    }

    /// <summary>A PTZ command of a client.</summary>
    [Serializable]
    public class DoPtzAction : ActionMessage<bool, VideoException>
    {
        public DoPtzAction(string sessionId, Guid userId, PtzCommand ptzCommand)
        {
            SessionId = sessionId;
            UserId = userId;
            PtzCommand = ptzCommand;
        }

        public string SessionId { get; private set; }
        public Guid UserId { get; private set; }
        public PtzCommand PtzCommand { get; private set; }
        /// <summary>True when the command comes from the web client rather than a mobile device.</summary>
        public bool WebClientSession { get; protected set; }
    }

    /// <summary>A PTZ command of a mobile client on a camera.</summary>
    [Serializable]
    public class DoMobilePtzAction : DoPtzAction
    {
        public DoMobilePtzAction(string sessionId, Guid userId, Guid cameraId, PtzCommand ptzCommand)
            : base(sessionId, userId, ptzCommand)
        {
            CameraId = cameraId;
        }

        public Guid CameraId { get; private set; }

        protected override string ToLogString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "DoMobilePtzAction Camera={0} Command={1}", CameraId, PtzCommand.GetType().Name);
        }
    }

    /// <summary>A PTZ command of a client that names no streaming server (older clients): the camera's streamer handles it.</summary>
    [Serializable]
    public class DoMobilePtzLegacyNotification
    {
        public DoMobilePtzLegacyNotification(DoMobilePtzAction action)
        {
            Action = action;
        }

        public DoMobilePtzAction Action { get; private set; }
    }
}
