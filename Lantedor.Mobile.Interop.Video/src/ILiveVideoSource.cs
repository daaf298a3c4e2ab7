/*
 * Extends IVideoSource for live sources with queued PTZ actions carrying the user's level.
 */
using Lantedor.Mobile.Common.Messages;
using Lantedor.Sdk.Media.Core;

namespace Lantedor.Mobile.Interop.Video
{
    public interface ILiveVideoSource : IVideoSource
    {
        void EnqueueDoPtz(DoConverterPtzAction request, byte userLevel);
    }
}
