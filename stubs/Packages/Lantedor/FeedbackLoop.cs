// Stand-in for the maker's Lantedor.FeedbackLoop library (state machine of events, states and side
// effects), not in the first commit. The mobile core only names these types: the event and state
// markers and the builder it registers.
namespace Lantedor.FeedbackLoop
{
    public interface IEvent
    {
    }

    public interface IState
    {
    }

    public interface IFeedbackLoopBuilder
    {
    }

    public sealed class FeedbackLoopBuilder : IFeedbackLoopBuilder
    {
    }
}
