using System;
using System.Collections.Concurrent;

namespace Lantedor.Mobile.Core.IoC
{
    /// <summary>
    /// Type-keyed registrations. A registered type is created anew on every resolve (callers such as
    /// the REST requests dispose what they resolve); a registered instance is handed out as it is.
    /// Resolving an interface that is not registered gives null, not an exception.
    /// </summary>
    public class DependencyContainer : IDependencyContainer
    {
        private readonly ConcurrentDictionary<Type, Func<object>> m_registrations = new ConcurrentDictionary<Type, Func<object>>();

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
            return m_registrations.TryGetValue(type, out var registration) ? registration() : null;
        }

        public void RegisterType<TInterface, TToConstruct>()
            where TInterface : class
            where TToConstruct : class, new() {
            RegisterType<TInterface, TToConstruct>(null);
        }

        public void RegisterType<TInterface, TToConstruct>(Action<TToConstruct> postCreateAction)
            where TInterface : class
            where TToConstruct : class, new() {
            m_registrations[typeof(TInterface)] = () => {
                var instance = new TToConstruct();
                postCreateAction?.Invoke(instance);
                return instance;
            };
        }

        public void RegisterInstance<TInterface>(TInterface instance) where TInterface : class {
            m_registrations[typeof(TInterface)] = () => instance;
        }
    }
}
