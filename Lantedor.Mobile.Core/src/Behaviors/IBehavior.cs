namespace Lantedor.Mobile.Core.Behaviors
{
    /// <summary>
    /// A behavior that can be attached to and detached from an object holding behaviors.
    /// </summary>
    public interface IBehavior
    {
        void AttachTo(IBehaviorCollection behaviorCollection);

        void DetachFrom(IBehaviorCollection behaviorCollection);
    }

    /// <summary>
    /// An object behaviors attach to.
    /// </summary>
    public interface IBehaviorCollection
    {
    }
}
