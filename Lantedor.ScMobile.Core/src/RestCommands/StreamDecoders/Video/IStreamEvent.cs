/*
 * Common contract for decoded stream events: each one reports its type name.
 */
namespace Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video
{
    public interface IStreamEvent
    {
        string EventTypeName { get; }
    }
}
