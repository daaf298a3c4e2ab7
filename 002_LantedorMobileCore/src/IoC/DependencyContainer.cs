using System;
using System.Collections.Concurrent;

namespace Lantedor.Mobile.Core.IoC
{
    /// <summary>
    /// Type-keyed registrations. A registered type is created on first resolve and kept, so every
    /// resolve of the same interface hands out the same instance. Resolving an interface that is
    /// not registered gives null, not an exception.
    /// </summary>
    public class DependencyContainer : IDependencyContainer
    {
        private readonly ConcurrentDictionary<Type, Lazy<object>> m_registrations = new ConcurrentDictionary<Type, Lazy<object>>();

        public bool CanResolve<T>() where T : class {
            return CanResolve(typeof(T));
        }

        public bool CanResolve(Type t) {
            return m_registrations.ContainsKey(t);
        }

        public bool TryResolve<T>(out T resolved) where T : class {
            resolved = ResolveType(typeof(T)) as T;
            return resolved != null;
        }

        public T Resolve<T>() where T : class {
            return ResolveType(typeof(T)) as T;
        }

        public object ResolveType(Type type) {
            return m_registrations.TryGetValue(type, out var registration) ? registration.Value : null;
        }

        public void RegisterType<TInterface, TToConstruct>()
            where TInterface : class
            where TToConstruct : class, new() {
            RegisterType<TInterface, TToConstruct>(null);
        }

        public void RegisterType<TInterface, TToConstruct>(Action<TToConstruct> postCreateAction)
            where TInterface : class
            where TToConstruct : class, new() {
            m_registrations[typeof(TInterface)] = new Lazy<object>(() => {
                var instance = new TToConstruct();
                postCreateAction?.Invoke(instance);
                return instance;
            });
        }

        public void RegisterInstance<TInterface>(TInterface instance) where TInterface : class {
            m_registrations[typeof(TInterface)] = new Lazy<object>(() => instance);
        }
    }
}
