using System;
using System.Collections.Generic;

using Lantedor.Mobile.Core.Extensions;

using Microsoft.Extensions.Logging;

namespace Lantedor.Mobile.Core.Modules
{
    /// <summary>
    /// Entry point for loading and initializing modules in a modular application.
    /// </summary>
    public sealed class ModuleManager : IModuleManager
    {
        private readonly IModuleInitializer _moduleInitializer;
        private readonly ILogger _logger;

        /// <summary>
        /// Keyed by module type and guarded by locking on the set itself.
        /// </summary>
        private readonly HashSet<Type> _loadedModules = new HashSet<Type>();

        public ModuleManager(IModuleInitializer moduleInitializer, ILogger<ModuleManager> logger)
        {
            _moduleInitializer = moduleInitializer;
            _logger = logger;
        }
        /// <summary>
        /// Triggers the initialization of the provided Module
        /// </summary>
        /// <param name="moduleInfo">Module that should be initialized.</param>
        public void LoadModule(ModuleInfo moduleInfo)
        {
            // this method can guarantee each module is initialized only once,
            // even if called multiple times concurrently.
            lock (_loadedModules)
            {
                // The type is marked loaded before initialization starts. A module whose
                // initialization fails is therefore not retried on a later call.
                if (!_loadedModules.Add(moduleInfo.ModuleType))
                    return;
            }

            // Not awaited: LoadModule returns before the module finishes initializing, and
            // failures are only logged with the module name.
            _moduleInitializer.InitializeAsync(moduleInfo)
                              .OnException(ex =>
                              {
                                  _logger.LogError(ex, "Error loading {moduleInfo.ModuleName}", moduleInfo.ModuleName);
                                  throw ex;
                              })
                              .FireAndForget();
        }
    }
}
