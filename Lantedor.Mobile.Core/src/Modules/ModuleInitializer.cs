/*
 * Creates a module through the container and runs its two setup phases in order. First comes
 * asynchronous type registration against the registry, then synchronous initialization against the
 * provider.
 */
using System;
using System.Threading.Tasks;

using Lantedor.Mobile.Core.Container;

namespace Lantedor.Mobile.Core.Modules
{
    /// <summary>
    /// Initializes modules.
    /// </summary>
    public sealed class ModuleInitializer : IModuleInitializer
    {
        private readonly IContainerProvider _containerProvider;

        private readonly IContainerRegistry _containerRegistry;

        public ModuleInitializer(IContainerProvider containerProvider, IContainerRegistry containerRegistry)
        {
            this._containerProvider = containerProvider;
            this._containerRegistry = containerRegistry;
        }

        /// <summary>
        /// Initializes a module within the application.
        /// </summary>
        /// <param name="moduleInfo">The module to be added to the application.</param>
        public async Task InitializeAsync(ModuleInfo moduleInfo)
        {
            // The module is resolved from the container, so its own constructor dependencies are
            // injected. The cast throws InvalidCastException if the resolved object is not an
            // IModule.
            var module = this.CreateModule(moduleInfo.ModuleType);

            await module.RegisterTypesAsync(this._containerRegistry);

            // Runs only after registration has completed, so Initialize can resolve the types the
            // module has just registered.
            module.Initialize(this._containerProvider);
        }

        private IModule CreateModule(Type moduleType)
            => (IModule)this._containerProvider.Resolve(moduleType);
    }
}
