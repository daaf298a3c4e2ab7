using Lantedor.FeedbackLoop;

namespace Lantedor.Mobile.Core.FeedbackLoop.SideEffects;

/// <summary>
/// Initial state of the navigation.
/// </summary>
public sealed record InitialNavigationState : IState
{
}
