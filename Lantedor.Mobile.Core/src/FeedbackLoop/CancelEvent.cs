using Lantedor.FeedbackLoop;

namespace Lantedor.Mobile.Core.FeedbackLoop;

/// <summary>
/// Triggered when a cancel error occurs.
/// </summary>
public sealed record CancelEvent : IEvent
{
}
