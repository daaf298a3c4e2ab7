/*
 * Resolves all implementations registered for a service type from a DryIoc container, either fresh
 * each time or from a per-type cache this locator builds up. In the caching path, registrations
 * with an implementation type are resolved once per concrete type and factory-only ones once per
 * factory ID. Later calls add only new registrations and return the whole cached set. Dispose
 * empties both caches.
 */
using DryIoc;
using Lantedor.Mobile.Core.Extensions;

namespace Lantedor.Mobile.Core.Services;

internal sealed class ServiceLocator : IServiceLocator
{
    private readonly IContainer _container;

    private Dictionary<Type, ISet<object>> _serviceCache { get; }
    private Dictionary<Type, ISet<int>> _serviceFactoryCache { get; }

    public ServiceLocator(IContainer container)
    {
        _container = container;
        _serviceCache = new Dictionary<Type, ISet<object>>();
        _serviceFactoryCache = new Dictionary<Type, ISet<int>>();
    }

    public IEnumerable<T> LocateAll<T>(LocateBehavior resolveBehavior = LocateBehavior.FindExistingInstancesWhenPossible)
    {
        switch (resolveBehavior)
        {
            case LocateBehavior.FindAllNewInstancesOnly:
                // Lazy enumeration asks the container on each iteration, and nothing goes into
                // this locator's caches.
                return _container.ResolveMany<T>(null, ResolveManyBehavior.AsLazyEnumerable);
            case LocateBehavior.FindExistingInstancesWhenPossible:
            default:
                return CreateOrFindInstances<T>();
        }
    }

    public void Dispose()
    {
        _serviceCache.Clear();
        _serviceFactoryCache.Clear();
    }

    private IEnumerable<T> CreateOrFindInstances<T>()
    {
        if (!_serviceCache.TryGetValue(typeof(T), out ISet<object>? cachedServices))
        {
            cachedServices = new HashSet<object>();
            _serviceCache.Add(typeof(T), cachedServices);
        }

        var serviceRegistrationInformations =
            _container.GetServiceRegistrations().Where(registration => registration.ServiceType == typeof(T));

        foreach (var serviceRegistrationInformation in serviceRegistrationInformations)
        {
            var registeredType = serviceRegistrationInformation.ImplementationType;

            if (registeredType is null)
            {
                if (!_serviceFactoryCache.TryGetValue(typeof(T), out ISet<int>? cachedFactoryIds))
                {
                    cachedFactoryIds = new HashSet<int>();
                    _serviceFactoryCache.Add(typeof(T), cachedFactoryIds);
                }

                var factory = serviceRegistrationInformation.Factory;

                // Factory registrations have no implementation type to compare, so the factory ID
                // records whether this registration already produced an instance.
                if (!cachedFactoryIds.Contains(factory.FactoryID))
                {
                    cachedFactoryIds.Add(factory.FactoryID);

                    var service = serviceRegistrationInformation.CreateInstance<T>(_container);
                    cachedServices.Add(service!);
                }
            }
            else
            {
                // The check is by runtime type, so a second registration with the same
                // implementation type is skipped once one instance of it is cached.
                if (cachedServices.All(cachedService => cachedService.GetType() != registeredType))
                {
                    var service = _container.Resolve(registeredType);
                    cachedServices.Add(service);
                }
            }
        }

        // The returned sequence reads the live cached set when enumerated, not a copy taken now.
        return cachedServices.Cast<T>();
    }
}
