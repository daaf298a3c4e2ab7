using DryIoc;
using Lantedor.Mobile.Core.Events;

namespace Lantedor.Mobile.Core.Container;

/// <summary>
/// The container facade over DryIoc. Creating it makes it the InstanceResolver's container and
/// registers it as IContainerRegistry, IContainerProvider and DryIoc's IContainer.
/// </summary>
public sealed class MobileCoreContainer : IContainerRegistry, IContainerProvider
{
    private readonly IContainer _container;

    public MobileCoreContainer()
        : this(new DryIoc.Container())
    {
    }

    public MobileCoreContainer(IContainer container)
    {
        _container = container;
        // Services that ask for either interface get this facade, not the raw DryIoc container.
        _container.Register(typeof(IContainerRegistry), Factory.OfInstance(this));
        _container.Register(typeof(IContainerProvider), Factory.OfInstance(this));
        // The last container created becomes the current one. Creating a second one replaces the
        // first for InstanceResolver.
        InstanceResolver.Current = this;
    }

    public IContainer Instance => _container;

    public IContainerRegistry Register<TInterface, TImplementation>() where TImplementation : TInterface
        => Register(typeof(TInterface), typeof(TImplementation));

    public IContainerRegistry Register(Type serviceType, Type implementationType)
    {
        // Transient reuse: every resolve builds a new instance.
        _container.Register(serviceType, Factory.Of(implementationType, Reuse.Transient));
        return this;
    }

    public IContainerRegistry RegisterSingleton<TInterface, TImplementation>() where TImplementation : TInterface
    {
        _container.Register(typeof(TInterface), Factory.Of(typeof(TImplementation), Reuse.Singleton));
        return this;
    }

    public IContainerRegistry RegisterInstance<TInterface>(TInterface instance)
    {
        _container.Register(typeof(TInterface), Factory.OfInstance(instance));
        return this;
    }

    public IContainerRegistry RegisterDelegate<TInterface>(Func<IContainerProvider, object> factory)
    {
        // The factory is given this facade, not DryIoc's resolver, and it runs again on every
        // resolve.
        _container.Register(typeof(TInterface), Factory.OfDelegate(_ => factory(this), Reuse.Transient));
        return this;
    }

    public IContainerRegistry RegisterForAggregation<TInterface, TImplementation>(bool singleton) where TImplementation : TInterface
    {
        var factory = Factory.Of(typeof(TImplementation), singleton ? Reuse.Singleton : Reuse.Transient);
        _container.Register(typeof(TInterface), factory, isDefault: false);
        // The locator resolves aggregated services by their implementation type: a singleton must
        // give the same instance there.
        if (singleton)
        {
            _container.Register(typeof(TImplementation), factory);
        }
        // The announcement is sent only after the registration, so aggregators that react to it
        // can already resolve the new implementation.
        PublishAggregatedServiceAdded(typeof(TInterface));
        return this;
    }

    public IContainerRegistry RegisterForAggregation<TInterface>(Func<IContainerProvider, object> factory)
    {
        _container.Register(typeof(TInterface), Factory.OfDelegate(_ => factory(this), Reuse.Transient), isDefault: false);
        PublishAggregatedServiceAdded(typeof(TInterface));
        return this;
    }

    public IContainerRegistry RegisterSingletonForAggregation<TInterface, TAggregatedInterface, TImplementation>()
        where TImplementation : TInterface, TAggregatedInterface
    {
        var factory = Factory.Of(typeof(TImplementation), Reuse.Singleton);
        // All three service types share one factory, so under singleton reuse each of them
        // resolves to the same instance.
        _container.Register(typeof(TInterface), factory);
        _container.Register(typeof(TImplementation), factory);
        _container.Register(typeof(TAggregatedInterface), factory, isDefault: false);
        // Only the aggregated interface is announced. The other two registrations do not notify
        // aggregators.
        PublishAggregatedServiceAdded(typeof(TAggregatedInterface));
        return this;
    }

    public IContainerRegistry RegisterForEventBroadcasting<TEvent>() where TEvent : BroadcastEventBase, new()
    {
        // One bus per event type: an ensured event stays pending in its bus until one subscriber takes it.
        var bus = new Lazy<BroadcastEventBus<TEvent>>(() => new BroadcastEventBus<TEvent>(), LazyThreadSafetyMode.PublicationOnly);
        // Each resolve gives a new event object, but all of them share the one bus captured above.
        _container.Register(typeof(TEvent), Factory.OfDelegate(_ =>
        {
            var broadcastEvent = new TEvent();
            broadcastEvent.SetEventMessagingBus(bus.Value);
            return broadcastEvent;
        }, Reuse.Transient));
        return this;
    }

    public IContainerRegistry Decorate<TInterface, TDecorator>() where TDecorator : TInterface
    {
        // TDecorator is built around the inner instance. Transient reuse gives a new decorator per
        // resolve.
        _container.RegisterDecorator(typeof(TInterface), (resolver, inner) => DryIoc.Container.Construct(resolver, typeof(TDecorator), inner), Reuse.Transient);
        return this;
    }

    public IContainerRegistry DecorateSingleton<TInterface, TDecorator>() where TDecorator : TInterface
    {
        // Singleton reuse: one decorator instance is kept and handed to every resolve.
        _container.RegisterDecorator(typeof(TInterface), (resolver, inner) => DryIoc.Container.Construct(resolver, typeof(TDecorator), inner), Reuse.Singleton);
        return this;
    }

    public T Resolve<T>() => (T)_container.Resolve(typeof(T), DryIoc.IfUnresolved.Throw);

    public object Resolve(Type type) => _container.Resolve(type, DryIoc.IfUnresolved.Throw);

    public object Resolve(Type type, IfUnresolved ifUnresolved)
        => _container.Resolve(type, ifUnresolved == IfUnresolved.ReturnDefault ? DryIoc.IfUnresolved.ReturnDefault : DryIoc.IfUnresolved.Throw);

    /// <summary>
    /// Disposing the returned provider disposes the DryIoc scope it wraps.
    /// </summary>
    public IScopedProvider OpenScope() => new ScopedProvider(_container.OpenScope());

    /// <summary>
    /// Aggregators already created learn of the new implementation (only once the event itself
    /// and its bus can be, i.e. once the event, ITimer and IThreadService are registered).
    /// </summary>
    private void PublishAggregatedServiceAdded(Type serviceType)
    {
        if (_container.IsRegistered(typeof(AggregatedServiceAddedEvent)) && _container.IsRegistered(typeof(Timers.ITimer))
            && _container.IsRegistered(typeof(Services.IThreadService)))
        {
            (_container.Resolve(typeof(AggregatedServiceAddedEvent), DryIoc.IfUnresolved.ReturnDefault) as AggregatedServiceAddedEvent)?.Publish(serviceType);
        }
    }

    private sealed class ScopedProvider : IScopedProvider
    {
        private readonly IResolverContext _scope;

        public ScopedProvider(IResolverContext scope) => _scope = scope;

        public object Resolve(Type type) => _scope.Resolve(type, DryIoc.IfUnresolved.Throw);

        public void Dispose() => _scope.Dispose();
    }
}
