// Stand-in for the Security Center SDK (Lantedor.Sdk.Media.Ptz.PtzCoordinatesManager): drives one
// camera's PTZ: commands and coordinates move the camera's position; the position is reported
// (CoordinatesReceived) after each command and twice a second while moving, and PtzStopped reports
// where a move ended.
using System;
using System.Threading;
using Lantedor.Sdk.Entities;

namespace Lantedor.Sdk.Media.Ptz
{
    public enum PtzCoordinatesType
    {
        Absolute,
        Relative
    }

    public class PtzCoordinatesEventArgs : EventArgs
    {
        internal PtzCoordinatesEventArgs(PtzPosition coordinates) { Coordinates = coordinates; }

        public PtzPosition Coordinates { get; private set; }
    }

    public class PtzCoordinatesManager : IDisposable
    {
        private readonly object m_lock = new object();
        private Camera m_camera;
        private Timer m_reportTimer;
        private bool m_panTilting;
        private bool m_zooming;

        public event EventHandler<PtzCoordinatesEventArgs> CoordinatesReceived;

        public event EventHandler<PtzCoordinatesEventArgs> PtzStopped;

        public void Initialize(IEngine engine, Guid camera)
        {
            if (engine == null)
            {
                throw new ArgumentNullException("engine");
            }
            m_camera = engine.GetEntity(camera) as Camera;
            if (m_camera == null)
            {
                throw new ArgumentException("No camera " + camera, "camera");
            }
            m_reportTimer = new Timer(state => ReportWhileMoving(), null, 500, 500);
        }

        /// <summary>
        /// Runs a PTZ command. StartPanTilt: pan and tilt speeds (-100..100); StartZoom: zoom speed
        /// (-100..100); SelectPreset / PtzActivateTourByIndex: the number; Center: the arguments that
        /// PtzCoordinatesManagerHelpers.ReadPtzArgument reads; the others take none.
        /// </summary>
        public void ControlPtz(PtzCommandType command, int arg1, int arg2)
        {
            var camera = Camera();
            bool stopped;
            lock (m_lock)
            {
                camera.ControlPtz(command, arg1, arg2);
                bool wasMoving = m_panTilting || m_zooming;
                if (command == PtzCommandType.StartPanTilt) m_panTilting = arg1 != 0 || arg2 != 0;
                else if (command == PtzCommandType.StopPanTilt) m_panTilting = false;
                else if (command == PtzCommandType.StartZoom) m_zooming = arg1 != 0;
                else if (command == PtzCommandType.StopZoom) m_zooming = false;
                else m_panTilting = m_zooming = false;
                stopped = !(m_panTilting || m_zooming) && (wasMoving || (command != PtzCommandType.StartPanTilt && command != PtzCommandType.StartZoom));
            }
            Report(camera.PtzPosition, stopped);
        }

        /// <summary>Moves to absolute coordinates (degrees, zoom factor) or by relative ones.</summary>
        public void SetCoordinates(PtzCoordinatesType type, double pan, double tilt, double zoom)
        {
            var camera = Camera();
            var info = camera.GetPtzCooordinatesInfo();
            if (type == PtzCoordinatesType.Absolute && info != null &&
                (pan < info.MinimumPanAngle - 360 || pan > info.MaximumPanAngle + 360 || zoom < 0 || zoom > info.MaxZoomFactor))
            {
                throw new ArgumentOutOfRangeException("pan", "Coordinates out of the camera's range");
            }
            lock (m_lock)
            {
                camera.SetCoordinates(type == PtzCoordinatesType.Relative, pan, tilt, zoom);
                m_panTilting = m_zooming = false;
            }
            Report(camera.PtzPosition, true);
        }

        public void Dispose()
        {
            var timer = m_reportTimer;
            m_reportTimer = null;
            if (timer != null)
            {
                timer.Dispose();
            }
        }

        private Camera Camera()
        {
            if (m_camera == null)
            {
                throw new InvalidOperationException("PtzCoordinatesManager is not initialized");
            }
            return m_camera;
        }

        private void ReportWhileMoving()
        {
            var camera = m_camera;
            if (camera != null && (m_panTilting || m_zooming))
            {
                Report(camera.PtzPosition, false);
            }
        }

        private void Report(PtzPosition position, bool stopped)
        {
            var args = new PtzCoordinatesEventArgs(position);
            var received = CoordinatesReceived;
            if (received != null)
            {
                received(this, args);
            }
            var stoppedHandler = PtzStopped;
            if (stopped && stoppedHandler != null)
            {
                stoppedHandler(this, args);
            }
        }
    }
}
