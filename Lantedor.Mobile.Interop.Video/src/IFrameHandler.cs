/*
 * Contract for receiving an RGB-decoded frame along with its frame time.
 */
using System;
using Lantedor.Sdk.Media;

namespace Lantedor.Mobile.Interop.Video
{
    internal interface IFrameHandler
    {
        void HandleRgbDecodedFrame(RgbDecodedFrame rgbDecodedFrame, DateTime frameTime);
    }
}
