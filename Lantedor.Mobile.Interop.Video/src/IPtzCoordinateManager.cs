/*
 * Disposable PTZ contract: turns a center-and-zoom request into a PtzCommand, sends a command type
 * with two integer arguments, and sets pan, tilt and zoom in a given coordinate type.
 */
using System;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Sdk;
using Lantedor.Sdk.Media.Ptz;
using PtzCommandType = Lantedor.Sdk.PtzCommandType;
using PtzCoordinatesType = Lantedor.Sdk.Media.Ptz.PtzCoordinatesType;

namespace Lantedor.Mobile.Interop.Video
{
    public interface IPtzCoordinateManager : IDisposable
    {
        PtzCommand GetPtzCommandFromCenterAndZoomPtzCommand(CenterAndZoomPtzCommand centerAndZoomPtzCommand);

        void ControlPtz(PtzCommandType ptzCommandType, int arg1, int arg2);

        void SetCoordinates(PtzCoordinatesType ptzCoordinatesType, Double pan, Double tilt, Double zoom);
    }
}
