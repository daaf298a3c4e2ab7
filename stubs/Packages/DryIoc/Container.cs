// Stand-in for the DryIoc package (IoC container), not served here. Only what the mobile core's
// container facade and its ServiceLocator call: registrations (transient, singleton, instance,
// delegate, open generic), decorators, resolution with constructor injection, ResolveMany,
// GetServiceRegistrations, Factory delegates and scopes.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace DryIoc
{
    public enum IfUnresolved { Throw, ReturnDefault }

    public enum ResolveManyBehavior { AsLazyEnumerable, AsFixedArray }

    public enum Reuse { Transient, Singleton, Scoped }

    public interface IResolver
    {
        object Resolve(Type serviceType, IfUnresolved ifUnresolved);
    }

    public interface IContainer : IResolver, IDisposable
    {
        void Register(Type serviceType, Factory factory, bool isDefault = true);
        void RegisterDecorator(Type serviceType, Func<IResolver, object, object> decorate, Reuse reuse);
        bool IsRegistered(Type serviceType);
        IEnumerable<ServiceRegistrationInfo> GetServiceRegistrations();
        IEnumerable<object> ResolveMany(Type serviceType, object serviceKey = null, ResolveManyBehavior behavior = ResolveManyBehavior.AsLazyEnumerable);
        IResolverContext OpenScope();
    }

    public interface IResolverContext : IResolver, IDisposable
    {
    }

    public sealed class ServiceInfo
    {
        public ServiceInfo(Type serviceType) { ServiceType = serviceType; }
        public Type ServiceType { get; }
    }

    public sealed class Request
    {
        private Request(IContainer container, ServiceInfo serviceInfo) { Container = container; ServiceInfo = serviceInfo; }
        public IContainer Container { get; }
        public ServiceInfo ServiceInfo { get; }
        public static Request Create(IContainer container, ServiceInfo serviceInfo) => new Request(container, serviceInfo);
    }

    /// <summary>How one registration creates its service: a type to construct or a delegate, with its reuse.</summary>
    public sealed class Factory
    {
        private static int s_lastId;
        private readonly Func<IResolver, Type, object> m_create;
        private object m_singleton;
        private bool m_created;

        private Factory(Type implementationType, Func<IResolver, Type, object> create, Reuse reuse)
        {
            FactoryID = Interlocked.Increment(ref s_lastId);
            ImplementationType = implementationType;
            m_create = create;
            Reuse = reuse;
        }

        public int FactoryID { get; }
        public Type ImplementationType { get; }
        public Reuse Reuse { get; }

        public static Factory Of(Type implementationType, Reuse reuse) =>
            new Factory(implementationType, (r, serviceType) => Container.Construct(r, CloseIfGeneric(implementationType, serviceType)), reuse);

        public static Factory OfDelegate(Func<IResolver, object> create, Reuse reuse) =>
            new Factory(null, (r, _) => create(r), reuse);

        public static Factory OfInstance(object instance) =>
            new Factory(instance?.GetType(), (_, __) => instance, Reuse.Singleton);

        /// <summary>A delegate that creates a new service each call, whatever the reuse.</summary>
        public Func<IResolver, object> GetDelegateOrDefault(Request request) =>
            resolver => m_create(resolver, request.ServiceInfo.ServiceType);

        internal object Get(IResolver resolver, Type serviceType)
        {
            // Scoped is kept like Singleton here, one instance per factory for the container's
            // life; DryIoc keeps one scoped instance per open scope.
            if (Reuse == Reuse.Transient)
                return m_create(resolver, serviceType);
            lock (this)
            {
                if (!m_created)
                {
                    m_singleton = m_create(resolver, serviceType);
                    m_created = true;
                }
                return m_singleton;
            }
        }

        private static Type CloseIfGeneric(Type implementationType, Type serviceType) =>
            implementationType.IsGenericTypeDefinition ? implementationType.MakeGenericType(serviceType.GetGenericArguments()) : implementationType;
    }

    public struct ServiceRegistrationInfo
    {
        public ServiceRegistrationInfo(Type serviceType, Factory factory) { ServiceType = serviceType; Factory = factory; }
        public Type ServiceType { get; }
        public Factory Factory { get; }
        public Type ImplementationType => Factory.ImplementationType;
        public ServiceInfo ToServiceInfo() => new ServiceInfo(ServiceType);
    }

    public class Container : IContainer, IResolverContext
    {
        private sealed class Registration
        {
            public Factory Factory;
            public bool IsDefault;
        }

        private sealed class Decorator
        {
            public Func<IResolver, object, object> Decorate;
            public Reuse Reuse;
            public readonly Dictionary<object, object> Singletons = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        }

        private readonly object m_lock = new object();
        private readonly List<(Type ServiceType, Registration Registration)> m_registrations = new List<(Type, Registration)>();
        private readonly Dictionary<Type, List<Decorator>> m_decorators = new Dictionary<Type, List<Decorator>>();

        public Container()
        {
            Register(typeof(IContainer), Factory.OfInstance(this));
            Register(typeof(IResolver), Factory.OfInstance(this));
        }

        public void Register(Type serviceType, Factory factory, bool isDefault = true)
        {
            lock (m_lock)
            {
                var registration = new Registration { Factory = factory, IsDefault = isDefault };
                m_registrations.Add((serviceType, registration));
            }
        }

        /// <summary>
        /// Wraps what the registrations of the service give, whenever they were registered; decorators
        /// apply in the order they were added (the last one outermost).
        /// </summary>
        public void RegisterDecorator(Type serviceType, Func<IResolver, object, object> decorate, Reuse reuse)
        {
            lock (m_lock)
            {
                if (!m_decorators.TryGetValue(serviceType, out var decorators))
                    m_decorators[serviceType] = decorators = new List<Decorator>();
                decorators.Add(new Decorator { Decorate = decorate, Reuse = reuse });
            }
        }

        public bool IsRegistered(Type serviceType)
        {
            lock (m_lock)
                return FindDefault(serviceType) != null || FindOpenGeneric(serviceType) != null;
        }

        public IEnumerable<ServiceRegistrationInfo> GetServiceRegistrations()
        {
            lock (m_lock)
                return m_registrations.Select(r => new ServiceRegistrationInfo(r.ServiceType, r.Registration.Factory)).ToList();
        }

        public IEnumerable<object> ResolveMany(Type serviceType, object serviceKey = null, ResolveManyBehavior behavior = ResolveManyBehavior.AsLazyEnumerable)
        {
            List<Registration> all;
            // serviceKey is ignored in this stub, so every registration of the type is returned;
            // DryIoc returns only those registered with that key.
            lock (m_lock)
                all = m_registrations.Where(r => r.ServiceType == serviceType).Select(r => r.Registration).ToList();
            var items = all.Select(r => Get(r, serviceType));
            return behavior == ResolveManyBehavior.AsLazyEnumerable ? items : items.ToArray();
        }

        public object Resolve(Type serviceType, IfUnresolved ifUnresolved)
        {
            Registration registration;
            lock (m_lock)
                registration = FindDefault(serviceType) ?? FindOpenGeneric(serviceType);

            if (registration != null)
                return Get(registration, serviceType);

            if (serviceType.IsGenericType && serviceType.GetGenericTypeDefinition() == typeof(IEnumerable<>))
            {
                var itemType = serviceType.GetGenericArguments()[0];
                var items = ResolveMany(itemType, null, ResolveManyBehavior.AsFixedArray).ToArray();
                var array = Array.CreateInstance(itemType, items.Length);
                Array.Copy(items, array, items.Length);
                return array;
            }

            if (serviceType.IsGenericType && serviceType.GetGenericTypeDefinition() == typeof(Func<>))
            {
                var resultType = serviceType.GetGenericArguments()[0];
                return MakeFunc(this, resultType, IfUnresolved.Throw);
            }

            // Concrete classes that are not registered are created as transients.
            if (serviceType.IsClass && !serviceType.IsAbstract && !serviceType.IsGenericTypeDefinition && serviceType != typeof(string)
                && serviceType.GetConstructors().Any())
                return Construct(this, serviceType);

            if (ifUnresolved == IfUnresolved.ReturnDefault)
                return null;
            throw new ContainerException($"Unable to resolve {serviceType}: it is not registered.");
        }

        private static object MakeFunc(IResolver resolver, Type resultType, IfUnresolved ifUnresolved) =>
            typeof(Container).GetMethod(nameof(MakeTypedFunc), BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(resultType).Invoke(null, new object[] { resolver, ifUnresolved });

        private static Func<T> MakeTypedFunc<T>(IResolver resolver, IfUnresolved ifUnresolved) => () => (T)resolver.Resolve(typeof(T), ifUnresolved);

        public IResolverContext OpenScope() => new Scope(this);

        /// <summary>
        /// Disposes nothing in this stub; DryIoc's container disposes the disposable singletons it
        /// created.
        /// </summary>
        public void Dispose()
        {
        }

        private object Get(Registration registration, Type serviceType)
        {
            var service = registration.Factory.Get(this, serviceType);
            List<Decorator> decorators;
            lock (m_lock)
                decorators = m_decorators.TryGetValue(serviceType, out var found) ? found.ToList() : new List<Decorator>();
            foreach (var decorator in decorators)
            {
                if (decorator.Reuse == Reuse.Singleton)
                {
                    lock (decorator.Singletons)
                    {
                        if (!decorator.Singletons.TryGetValue(service, out var decorated))
                            decorator.Singletons[service] = decorated = decorator.Decorate(this, service);
                        service = decorated;
                    }
                }
                else
                {
                    service = decorator.Decorate(this, service);
                }
            }
            return service;
        }

        /// <summary>
        /// Picks the last default registration; DryIoc throws when a service has more than one
        /// default registration instead of choosing.
        /// </summary>
        private Registration FindDefault(Type serviceType) =>
            m_registrations.LastOrDefault(r => r.ServiceType == serviceType && r.Registration.IsDefault).Registration;

        private Registration FindOpenGeneric(Type serviceType) =>
            serviceType.IsGenericType && !serviceType.IsGenericTypeDefinition ? FindDefault(serviceType.GetGenericTypeDefinition()) : null;

        /// <summary>
        /// Creates the type through its public constructor with the most parameters that can all be
        /// given: registered services, else the parameter's default value, else null for a parameter
        /// declared nullable.
        /// </summary>
        public static object Construct(IResolver resolver, Type type, params object[] overrides)
        {
            var constructors = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).ToList();
            if (constructors.Count == 0)
                throw new ContainerException($"Unable to create {type}: it has no public constructor.");

            Exception lastError = null;
            foreach (var constructor in constructors)
            {
                var parameters = constructor.GetParameters();
                var arguments = new object[parameters.Length];
                var ok = true;
                for (var i = 0; i < parameters.Length && ok; i++)
                {
                    var parameterType = parameters[i].ParameterType;
                    var given = overrides.FirstOrDefault(o => o != null && parameterType.IsInstanceOfType(o));
                    if (given != null)
                    {
                        arguments[i] = given;
                        continue;
                    }
                    if (parameterType.IsGenericType && parameterType.GetGenericTypeDefinition() == typeof(Func<>))
                    {
                        // A Func<T?> gives null where T is not registered.
                        var nullability = new NullabilityInfoContext().Create(parameters[i]).GenericTypeArguments;
                        var resultOptional = nullability.Length == 1 && nullability[0].WriteState == NullabilityState.Nullable;
                        arguments[i] = MakeFunc(resolver, parameterType.GetGenericArguments()[0], resultOptional ? IfUnresolved.ReturnDefault : IfUnresolved.Throw);
                        continue;
                    }
                    try
                    {
                        var optional = parameters[i].HasDefaultValue || IsDeclaredNullable(parameters[i]);
                        arguments[i] = resolver.Resolve(parameterType, optional ? IfUnresolved.ReturnDefault : IfUnresolved.Throw);
                        if (arguments[i] == null && parameters[i].HasDefaultValue)
                            arguments[i] = parameters[i].DefaultValue;
                    }
                    catch (ContainerException e)
                    {
                        lastError = e;
                        ok = false;
                    }
                }
                if (ok)
                    return constructor.Invoke(arguments);
            }
            throw new ContainerException($"Unable to create {type}: {lastError?.Message}", lastError);
        }

        private static bool IsDeclaredNullable(ParameterInfo parameter) =>
            !parameter.ParameterType.IsValueType && new NullabilityInfoContext().Create(parameter).WriteState == NullabilityState.Nullable;

        private sealed class Scope : IResolverContext
        {
            private readonly Container m_container;

            public Scope(Container container) { m_container = container; }

            public object Resolve(Type serviceType, IfUnresolved ifUnresolved) => m_container.Resolve(serviceType, ifUnresolved);

            /// <summary>
            /// Disposes nothing; a DryIoc scope disposes the disposable services resolved in it.
            /// </summary>
            public void Dispose()
            {
            }
        }
    }

    public class ContainerException : InvalidOperationException
    {
        public ContainerException(string message, Exception inner = null) : base(message, inner) { }
    }

    public static class ResolverExtensions
    {
        public static T Resolve<T>(this IResolver resolver) => (T)resolver.Resolve(typeof(T), IfUnresolved.Throw);

        public static object Resolve(this IResolver resolver, Type serviceType) => resolver.Resolve(serviceType, IfUnresolved.Throw);

        public static IEnumerable<T> ResolveMany<T>(this IContainer container, object serviceKey = null, ResolveManyBehavior behavior = ResolveManyBehavior.AsLazyEnumerable) =>
            container.ResolveMany(typeof(T), serviceKey, behavior).Cast<T>();
    }
}
