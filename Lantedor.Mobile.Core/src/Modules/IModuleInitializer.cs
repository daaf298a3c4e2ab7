using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Modules
{
    /// <summary>
    /// Initializes modules using the IContainerProvider & IContainerRegistry.
    /// </summary>
    public interface IModuleInitializer
    {
        /// <summary>
        /// Initialize the specificed module.
        /// </summary>
        /// <param name="moduleInfo"></param>
        Task InitializeAsync(ModuleInfo moduleInfo);
    }
}
