using Lantedor.FeedbackLoop;

namespace Lantedor.Mobile.Core.FeedbackLoop;

/// <summary>
/// No events were expected.
/// </summary>
public sealed record NoEvent : IEvent
{
}
