/*
 * Converts a tap point or dragged rectangle on the displayed video into a PTZ command for one
 * camera, and passes direct PTZ control and coordinate sets through to an SDK coordinates manager.
 * Each request is checked against the view size, then sent either to an image-relative Center
 * command or to an absolute pan, tilt and zoom computed from fields of view and clamped by
 * RestrictedPanTilt. The two report handlers and the absolute path share the reported position,
 * the predicted position and two flags that choose which position the next move starts from.
 * Dispose unhooks the handlers and releases the manager and the logger.
 */
namespace Lantedor.Mobile.Interop.Video
{
    using System;
    using Lantedor.Diagnostics.Logging;
    using Lantedor.Mobile.Common.Messages;
    using Lantedor.Sdk;
    using Lantedor.Sdk.Entities;
    using Camera = Lantedor.Sdk.Entities.Camera;
    using Lantedor.Sdk.Media;
    using Lantedor.Sdk.Media.Ptz;
    using PtzCommandType = Lantedor.Sdk.PtzCommandType;
    using PtzCoordinatesType = Lantedor.Sdk.Media.Ptz.PtzCoordinatesType;
    using Point3DV2 = System.Windows.Media.Media3D.Point3D;
    using PointV2 = System.Windows.Point;
    using RectV2 = System.Windows.Rect;
    using SizeV2 = System.Windows.Size;

    /// <summary>
    /// Turns tap or drag rectangles on the video into PTZ commands, tracking the camera's reported
    /// position and an expected position between reports.
    /// </summary>
    internal sealed class PtzCoordinateManager : IPtzCoordinateManager, IDisposable
    {
        private readonly double m_horizontalFieldOfView;
        private readonly bool m_invertPanAxis;
        private readonly bool m_invertTiltAxis;
        private readonly double m_maximumPanAngle;
        private readonly double m_maximumTiltAngle;
        private readonly double m_maximumZoomFactor;
        private readonly double m_minimumPanAngle;
        private readonly double m_minimumTiltAngle;
        private readonly bool m_supportImageRelativePositioning;
        private readonly FlipMode m_tiltFlipMode;
        private readonly double m_verticalFieldOfView;
        /// <summary>
        /// Last position the camera reported, with pan in X, tilt in Y and zoom in Z; Z also
        /// divides the field of view inside RestrictedPanTilt.
        /// </summary>
        private Point3DV2 m_currentPtzPosition;
        private bool m_disposed;
        /// <summary>
        /// Set by the first coordinate or stop report and never cleared; until then no absolute
        /// move is produced.
        /// </summary>
        private bool m_isAbsoluteCoordinatesInitialized;
        /// <summary>
        /// True only between a stop report and the next absolute move, which clears it.
        /// </summary>
        private bool m_isAbsoluteCoordinateValidated;
        private ILogger m_logger;
        private PtzCoordinatesManager m_ptzCoordinatesManager;
        /// <summary>
        /// Predicted position after the last absolute command; relative moves do not update these
        /// three values, so reports replace them.
        /// </summary>
        private double m_theoreticalCurrentPan;
        private double m_theoreticalCurrentTilt;
        private double m_theoreticalCurrentZoom;

        public PtzCoordinateManager(IEngine engine, Camera camera)
            : this(engine, camera, null)
        {
        }

        internal PtzCoordinateManager(IEngine engine, Camera camera, PtzCoordinatesManager ptzCoordinatesManager)
        {
            m_logger = GlobalLogManager.CreateInstanceLogger(this);
            // The public constructor passes null here, so it always builds its own manager; the
            // internal overload lets a caller supply one.
            m_ptzCoordinatesManager = ptzCoordinatesManager ?? new PtzCoordinatesManager();
            m_ptzCoordinatesManager.Initialize(engine, camera.Guid);
            // Image-relative positioning is preferred when supported; otherwise absolute moves are
            // computed from fields of view.
            m_supportImageRelativePositioning = PtzCommandExecuter.IsPtzSupported(camera, Lantedor.Sdk.PtzCommandType.ImageRelativePositioning);
            // The report handlers are attached only for absolute positioning; without it
            // m_isAbsoluteCoordinatesInitialized stays false and the absolute path always returns
            // null.
            if (PtzCommandExecuter.IsPtzSupported(camera, Lantedor.Sdk.PtzCommandType.AbsolutePositioning))
            {
                m_ptzCoordinatesManager.CoordinatesReceived += OnCoordinatesManagerCoordinatesReceived;
                m_ptzCoordinatesManager.PtzStopped += OnCoordinatesManagerPtzStopped;
                IPtzCoordinates ptzCoordinateInfo = camera.GetPtzCooordinatesInfo();
                if (ptzCoordinateInfo != null)
                {
                    m_maximumZoomFactor = ptzCoordinateInfo.MaxZoomFactor;
                    m_horizontalFieldOfView = ptzCoordinateInfo.HorizontalFieldOfView;
                    m_verticalFieldOfView = ptzCoordinateInfo.VerticalFieldOfView;
                    m_minimumPanAngle = ptzCoordinateInfo.MinimumPanAngle;
                    m_maximumPanAngle = ptzCoordinateInfo.MaximumPanAngle;
                    m_minimumTiltAngle = ptzCoordinateInfo.MinimumTiltAngle;
                    m_maximumTiltAngle = ptzCoordinateInfo.MaximumTiltAngle;
                    m_invertTiltAxis = ptzCoordinateInfo.InvertTiltAxis;
                    m_invertPanAxis = ptzCoordinateInfo.InvertPanAxis;
                    m_tiltFlipMode = ptzCoordinateInfo.TiltFlipMode;
                }
                else
                {
                    // With no coordinate info all limits stay zero; a zero field of view makes
                    // GetMoveToAbsoluteCoordinatePtzCommand return null.
                    m_maximumZoomFactor = default(double);
                    m_horizontalFieldOfView = default(double);
                    m_verticalFieldOfView = default(double);
                    m_minimumPanAngle = default(double);
                    m_maximumPanAngle = default(double);
                    m_minimumTiltAngle = default(double);
                    m_maximumTiltAngle = default(double);
                    m_invertTiltAxis = default(bool);
                    m_invertPanAxis = default(bool);
                    m_tiltFlipMode = default(FlipMode);
                }
            }
            else
            {
                // Without absolute positioning the limits are zero as well, so a centre-and-zoom
                // request yields a command only through image-relative positioning.
                m_maximumZoomFactor = default(double);
                m_horizontalFieldOfView = default(double);
                m_verticalFieldOfView = default(double);
                m_minimumPanAngle = default(double);
                m_maximumPanAngle = default(double);
                m_minimumTiltAngle = default(double);
                m_maximumTiltAngle = default(double);
                m_invertTiltAxis = default(bool);
                m_invertPanAxis = default(bool);
                m_tiltFlipMode = default(FlipMode);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path does work; there is no finalizer, so the false branch does
        /// nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            // The flag makes a second Dispose do nothing; it is set only on the disposing path.
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Handlers are removed before the manager is disposed so later reports do not
                    // reach this object; ControlPtz and SetCoordinates use the manager without a
                    // null check, so they must not be called after this.
                    if (m_ptzCoordinatesManager != null)
                    {
                        m_ptzCoordinatesManager.CoordinatesReceived -= OnCoordinatesManagerCoordinatesReceived;
                        m_ptzCoordinatesManager.PtzStopped -= OnCoordinatesManagerPtzStopped;
                        m_ptzCoordinatesManager.Dispose();
                        m_ptzCoordinatesManager = null;
                    }

                    if (m_logger != null)
                    {
                        m_logger.Dispose();
                        m_logger = null;
                    }

                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// The expected position resets from the camera on the first report, or always when
        /// relative moves are used, since those are not predicted locally.
        /// </summary>
        private void OnCoordinatesManagerCoordinatesReceived(object sender, PtzCoordinatesEventArgs e)
        {
            m_currentPtzPosition = new Point3DV2(e.Coordinates.Pan, e.Coordinates.Tilt, e.Coordinates.Zoom);
            if (!m_isAbsoluteCoordinatesInitialized || m_supportImageRelativePositioning)
            {
                m_theoreticalCurrentPan = m_currentPtzPosition.X;
                m_theoreticalCurrentTilt = m_currentPtzPosition.Y;
                m_theoreticalCurrentZoom = m_currentPtzPosition.Z;
            }

            // Set after the copy above, so the first report always seeds the predicted position.
            m_isAbsoluteCoordinatesInitialized = true;
        }

        /// <summary>
        /// A stop report marks the real position as current, so the next absolute move starts from
        /// it rather than from the prediction.
        /// </summary>
        private void OnCoordinatesManagerPtzStopped(object sender, PtzCoordinatesEventArgs e)
        {
            m_currentPtzPosition = new Point3DV2(e.Coordinates.Pan, e.Coordinates.Tilt, e.Coordinates.Zoom);
            // With this flag set, the next absolute move starts from this stop position, not from
            // the prediction.
            m_isAbsoluteCoordinateValidated = true;
            m_isAbsoluteCoordinatesInitialized = true;
        }

        public void ControlPtz(Lantedor.Sdk.PtzCommandType ptzCommandType, int arg1, int arg2)
        {
            // Passed straight to the SDK manager; the predicted position is not updated, so a
            // following absolute move may start from a stale prediction until a report arrives.
            m_ptzCoordinatesManager.ControlPtz(ptzCommandType, arg1, arg2);
        }

        public PtzCommand GetPtzCommandFromCenterAndZoomPtzCommand(CenterAndZoomPtzCommand centerAndZoomPtzCommand)
        {
            // A null request yields null, as does a view size that is empty or not positive in
            // either dimension.
            if (centerAndZoomPtzCommand == null)
            {
                return null;
            }
            bool isPoint;
            // Positive width and height are required because both paths divide rectangle edges by
            // them.
            if (!centerAndZoomPtzCommand.ParentSize.IsEmpty && centerAndZoomPtzCommand.ParentSize.Width > 0 && centerAndZoomPtzCommand.ParentSize.Height > 0)
            {
                // A tap arrives as a zero-size rectangle; it recenters without changing zoom.
                isPoint = centerAndZoomPtzCommand.ZoomRect.Width == 0 && centerAndZoomPtzCommand.ZoomRect.Height == 0 && centerAndZoomPtzCommand.ZoomRect.TopLeft == centerAndZoomPtzCommand.ZoomRect.BottomRight;
                // Image-relative support wins even when absolute positioning is also available.
                if (!m_supportImageRelativePositioning)
                {
                    return GetMoveToAbsoluteCoordinatePtzCommand(centerAndZoomPtzCommand.ZoomRect, centerAndZoomPtzCommand.ParentSize, isPoint);
                }
                else
                {
                    return GetMoveToImageRelativeCoordinatePtzCommand(centerAndZoomPtzCommand.ZoomRect, centerAndZoomPtzCommand.ParentSize, isPoint);
                }
            }
            else
            {
                return null;
            }
        }

        public void SetCoordinates(Lantedor.Sdk.Media.Ptz.PtzCoordinatesType ptzCoordinatesType, double pan, double tilt, double zoom)
        {
            m_ptzCoordinatesManager.SetCoordinates(ptzCoordinatesType, pan, tilt, zoom);
        }

        private PtzCommand GetMoveToAbsoluteCoordinatePtzCommand(RectV2 zoomRect, SizeV2 parentSize, bool isPoint)
        {
            // In WPF a zero-size Rect is not IsEmpty, so a tap passes; a rectangle with zero width
            // but non-zero height is not a point and returns null.
            if (!zoomRect.IsEmpty && (zoomRect.Width > 0 || isPoint) && (zoomRect.Height > 0 || isPoint))
            {
                // Converts to fractions of the view, then shifts so the image centre is 0,0: on a
                // 200x100 view, a tap at 150,25 becomes 0.25,-0.25.
                var formattedZoomRect = new RectV2(new PointV2(zoomRect.Left / parentSize.Width, zoomRect.Top / parentSize.Height),
                                                  new PointV2(zoomRect.Right / parentSize.Width, zoomRect.Bottom / parentSize.Height));

                formattedZoomRect.Offset(-0.5, -0.5);

                // No move until one position report has arrived with non-zero zoom, since zoom is
                // a divisor below.
                if (m_currentPtzPosition.Z != 0 && m_isAbsoluteCoordinatesInitialized && m_horizontalFieldOfView > 0 && m_verticalFieldOfView > 0 && m_ptzCoordinatesManager != null)
                {
                    // Centre of the rectangle in the shifted frame; for a tap this is the tap
                    // point itself.
                    var point = new PointV2(formattedZoomRect.Left + formattedZoomRect.Width / 2.0, formattedZoomRect.Top + formattedZoomRect.Height / 2.0);
                    double currentPan = m_theoreticalCurrentPan;
                    double currentTilt = m_theoreticalCurrentTilt;
                    double zoom = m_theoreticalCurrentZoom;
                    // After a stop report the real position is used, since the prediction may have
                    // drifted from it.
                    if (m_isAbsoluteCoordinateValidated)
                    {
                        currentPan = m_currentPtzPosition.X;
                        currentTilt = m_currentPtzPosition.Y;
                        zoom = m_currentPtzPosition.Z;
                    }

                    // Field of view narrows with zoom: 60 degrees at zoom 2 covers 30, so a tap at
                    // x 0.25 pans by 7.5 degrees.
                    double currentHorizontalFieldOfView = m_horizontalFieldOfView / zoom;
                    double currentVerticalFieldOfView = m_verticalFieldOfView / zoom;
                    // A rectangle a quarter of the view wide gives factor 4, capped at the maximum
                    // zoom.
                    double zoomFactor = 1.0 / formattedZoomRect.Width;

                    double panOffset = currentHorizontalFieldOfView * point.X;
                    double tiltOffset = currentVerticalFieldOfView * point.Y;

                    // Inverted axes flip the sign, so a tap right of centre pans toward lower
                    // angles on such cameras.
                    tiltOffset = m_invertTiltAxis ? (-tiltOffset) : tiltOffset;
                    panOffset = m_invertPanAxis ? (-panOffset) : panOffset;

                    double newPan = currentPan + panOffset;
                    double newTilt = currentTilt + tiltOffset;

                    var newZoom = zoom;
                    // Example: current zoom 2 and a rectangle a quarter of the view wide give 2 x
                    // 4 = 8, lowered to 6 if the maximum is 6; a rectangle wider than the view
                    // gives a factor under 1 and zooms out, with no lower limit.
                    if (!isPoint)
                    {
                        newZoom = zoom * zoomFactor;
                        if (newZoom > m_maximumZoomFactor)
                        {
                            newZoom = m_maximumZoomFactor;
                        }
                    }

                    // Until the camera reports a stop, the next move builds on the predicted
                    // position stored below.
                    m_isAbsoluteCoordinateValidated = false;
                    // Limits are applied before the prediction is stored, so the stored values
                    // match the command sent.
                    RestrictedPanTilt(ref newTilt, ref newPan);
                    m_theoreticalCurrentTilt = newTilt;
                    m_theoreticalCurrentPan = newPan;
                    m_theoreticalCurrentZoom = newZoom;
                    // Values are in the camera's own angle and zoom units, in pan, tilt, zoom
                    // order.
                    return new SetPositionPtzCommand(Lantedor.Mobile.Common.Messages.PtzCoordinatesType.Absolute, newPan, newTilt, newZoom);
                }
            }

            return null;
        }

        /// <summary>
        /// Static, so it neither reads nor updates the tracked positions; the camera works out the
        /// move from image fractions.
        /// </summary>
        private static PtzCommand GetMoveToImageRelativeCoordinatePtzCommand(RectV2 zoomRect, SizeV2 parentSize, bool isPoint)
        {
            if (!zoomRect.IsEmpty && (zoomRect.Width > 0 || isPoint) && (zoomRect.Height > 0 || isPoint))
            {
                if (parentSize.Width > 0 && parentSize.Height > 0)
                {
                    // Example: on a 200-wide view a rectangle from x 50 to 100 becomes 0.25 to
                    // 0.5, giving a centre of 3.75 tenths and a zoom argument of 4; a tap has zero
                    // width and so always sends zoom 1.
                    var normalizedZoomRect = new RectV2(new PointV2(zoomRect.Left / parentSize.Width, zoomRect.Top / parentSize.Height),
                                                       new PointV2(zoomRect.Right / parentSize.Width, zoomRect.Bottom / parentSize.Height));
                    int onScreenVerticalPosition;
                    int onScreenHorizontalPosition;
                    // Centre point given in tenths of the view, and zoom as inverse width, with a
                    // zero width read as 1.
                    PtzCoordinatesManagerHelpers.ConvertPtzArgument((normalizedZoomRect.X + normalizedZoomRect.Width / 2.0) * 10,
                                                                   (normalizedZoomRect.Y + normalizedZoomRect.Height / 2.0) * 10,
                                                                   1 / (normalizedZoomRect.Width != 0 ? normalizedZoomRect.Width : 1),
                                                                   out onScreenHorizontalPosition,
                                                                   out onScreenVerticalPosition);
                    // The converted integers become the horizontal and vertical arguments of a
                    // Center command.
                    return new PtzCommand(Lantedor.Mobile.Common.Messages.PtzCommandType.Center, onScreenHorizontalPosition, onScreenVerticalPosition);
                }
            }

            return null;
        }

        private void RestrictedPanTilt(ref double newTilt, ref double newPan)
        {
            // NormalFlip: going below minimum tilt flips pan by 180 and reflects tilt back inside;
            // with minimum -90, a tilt of -100 becomes -80.
            if (m_tiltFlipMode == FlipMode.NormalFlip)
            {
                if (newTilt < m_minimumTiltAngle)
                {
                    // The pan turns 180 degrees away from whichever limit it is nearer; with
                    // limits 0 and 360, pan 20 becomes 200.
                    if (Math.Abs(newPan - m_minimumPanAngle) < Math.Abs(newPan - m_maximumPanAngle))
                    {
                        newPan = newPan + 180;
                    }
                    else
                    {
                        newPan = newPan - 180;
                    }
                    newTilt = newTilt < m_minimumTiltAngle ? m_minimumTiltAngle + (m_minimumTiltAngle - newTilt) : newTilt;
                }
                else if (newTilt > m_maximumTiltAngle)
                {
                    newTilt = m_maximumTiltAngle;
                }
            }
            else if (m_tiltFlipMode == FlipMode.Equivalent)
            {
                // Equivalent mode mirrors NormalFlip at the upper limit: with maximum 90, a tilt
                // of 100 becomes 80 and pan turns by 180.
                if (newTilt > m_maximumTiltAngle)
                {
                    if (Math.Abs(newPan - m_minimumPanAngle) < Math.Abs(newPan - m_maximumPanAngle))
                    {
                        newPan = newPan + 180;
                    }
                    else
                    {
                        newPan = newPan - 180;
                    }
                    newTilt = newTilt > m_maximumTiltAngle ? m_maximumTiltAngle + (m_maximumTiltAngle - newTilt) : newTilt;
                }
                else if (newTilt < m_minimumTiltAngle)
                {
                    newTilt = m_minimumTiltAngle;
                }
            }
            else
            {
                // Any other flip mode only clamps tilt to its range, with no pan change.
                if (newTilt > m_maximumTiltAngle)
                {
                    newTilt = m_maximumTiltAngle;
                }
                else if (newTilt < m_minimumTiltAngle)
                {
                    newTilt = m_minimumTiltAngle;
                }
            }

            // A pan range under one degree, truncated to int, is a fixed pan and always snaps to
            // the minimum.
            if ((int)(m_maximumPanAngle - m_minimumPanAngle) <= 0)
            {
                newPan = m_minimumPanAngle;
                return;
            }
            // Out-of-range pan is tried one turn the other way; if still out, it picks the limit
            // whose side half the current view still reaches, using the reported zoom.
            if (newPan > m_maximumPanAngle)
            {
                // Example: limits -180 and 180 with a requested pan of 200 give -160, which is
                // accepted.
                var testNewPan = newPan - 360;
                if (testNewPan > m_minimumPanAngle)
                {
                    newPan = testNewPan;
                }
                else
                {
                    // Example: limits 0 and 350, pan 355 gives -5; with a 60 degree field at zoom
                    // 1, -5 + 30 = 25 is above 0, so pan snaps to 0. Z is non-zero here because
                    // the caller checks it before computing.
                    if (testNewPan + m_horizontalFieldOfView / m_currentPtzPosition.Z / 2 > m_minimumPanAngle)
                    {
                        newPan = m_minimumPanAngle;
                    }
                    else
                    {
                        newPan = m_maximumPanAngle;
                    }
                }
            }
            else if (newPan < m_minimumPanAngle)
            {
                // Same test mirrored: a pan under the minimum is tried one turn higher, and if
                // still too high, the half-view reach decides between the two limits.
                var testNewPan = newPan + 360;
                if (testNewPan < m_maximumPanAngle)
                {
                    newPan = testNewPan;
                }
                else
                {
                    if (testNewPan - m_horizontalFieldOfView / m_currentPtzPosition.Z / 2 < m_maximumPanAngle)
                    {
                        newPan = m_maximumPanAngle;
                    }
                    else
                    {
                        newPan = m_minimumPanAngle;
                    }
                }
            }
        }
    }
}
