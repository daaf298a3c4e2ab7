/*
 * Inversion-of-control contract that registers concrete types or existing instances against
 * interfaces, then resolves, probes or try-resolves them by generic or runtime type.
 */
using System;

namespace Lantedor.Mobile.Core.IoC
{
    public interface IDependencyContainer
    {
        bool CanResolve<T>() where T : class;
        bool CanResolve(Type t);
        bool TryResolve<T>(out T resolved) where T : class;
        T Resolve<T>() where T : class;
        object ResolveType(Type type);
        void RegisterType<TInterface, TToConstruct>()
            where TInterface : class
            where TToConstruct : class, new();
        /// <summary>
        /// The new() constraint lets the container construct the type itself; the action receives
        /// the created instance.
        /// </summary>
        void RegisterType<TInterface, TToConstruct>(Action<TToConstruct> postCreateAction)
            where TInterface : class
            where TToConstruct : class, new();
        void RegisterInstance<TInterface>(TInterface instance)
            where TInterface : class;
    }
}
