namespace Lantedor.Mobile.Core.Container;

/// <summary>
/// Registrations of the mobile core and of the apps. Register gives a new instance at each
/// resolve, RegisterSingleton one instance; the aggregation registrations add one more
/// implementation to the set that IServiceLocator/IServiceAggregator enumerate; Decorate wraps the
/// service registered before it.
/// </summary>
public interface IContainerRegistry
{
    IContainerRegistry Register<TInterface, TImplementation>() where TImplementation : TInterface;

    IContainerRegistry Register(Type serviceType, Type implementationType);

    IContainerRegistry RegisterSingleton<TInterface, TImplementation>() where TImplementation : TInterface;

    IContainerRegistry RegisterInstance<TInterface>(TInterface instance);

    IContainerRegistry RegisterDelegate<TInterface>(Func<IContainerProvider, object> factory);

    IContainerRegistry RegisterForAggregation<TInterface, TImplementation>(bool singleton) where TImplementation : TInterface;

    IContainerRegistry RegisterForAggregation<TInterface>(Func<IContainerProvider, object> factory);

    IContainerRegistry RegisterSingletonForAggregation<TInterface, TAggregatedInterface, TImplementation>()
        where TImplementation : TInterface, TAggregatedInterface;

    /// <summary>Each resolve of the event gives an instance connected to the event's bus.</summary>
    IContainerRegistry RegisterForEventBroadcasting<TEvent>() where TEvent : Events.BroadcastEventBase, new();

    IContainerRegistry Decorate<TInterface, TDecorator>() where TDecorator : TInterface;

    IContainerRegistry DecorateSingleton<TInterface, TDecorator>() where TDecorator : TInterface;
}
