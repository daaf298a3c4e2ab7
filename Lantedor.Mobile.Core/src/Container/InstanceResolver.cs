namespace Lantedor.Mobile.Core.Container;

/// <summary>
/// Process-wide access to the container, for the classes that are not created by it (pages,
/// view models' bases, events' buses). Set when a MobileCoreContainer is created.
/// </summary>
public static class InstanceResolver
{
    public static IContainerProvider Current { get; internal set; }

    public static T Resolve<T>()
    {
        return Current.Resolve<T>();
    }
}
