using System;

namespace Lantedor.Mobile.Core.Modules
{
    /// <summary>
    /// Wrapper for module type and additional runtime information;
    /// </summary>
    public sealed class ModuleInfo
    {
        /// <summary>
        /// ModuleManager tracks load-once state by ModuleType, not by ModuleName, so two types
        /// sharing a name still load separately.
        /// </summary>
        public ModuleInfo(Type moduleType, ModuleInitializationMode initializationMode)
        {
            ModuleName = moduleType.FullName ?? moduleType.Name;
            ModuleType = moduleType;
            InitializationMode = initializationMode;
        }

        /// <summary>
        /// Gets the module name. Uses the Type's FullName, or its Name when FullName is not available.
        /// </summary>
        public string ModuleName { get; }

        /// <summary>
        /// Gets the module type.
        /// </summary>
        public Type ModuleType { get; }

        public ModuleInitializationMode InitializationMode { get; }
    }
}
