using Lantedor.FeedbackLoop;
using Lantedor.Mobile.Core.Navigation;

namespace Lantedor.Mobile.Core.FeedbackLoop.SideEffects;

/// <summary>
/// Navigation parameters received.
/// </summary>
/// <param name="NavigationParameters">The navigation parameters.</param>
public sealed record NavigationParametersReceivedEvent(NavigationParameters NavigationParameters) : IEvent;
