/*
 * Decides from a frame's tick count whether that frame should be processed.
 */
namespace Lantedor.Mobile.Core.Helpers
{
    public interface IFrameRateEnforcer
    {
        bool NeedToProcess(long frameTicks);
    }
}
