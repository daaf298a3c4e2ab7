using Lantedor.Mobile.Core.Container;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Modules
{
    /// <summary>
    /// Types are added through the registry; Initialize then receives a provider to resolve
    /// services.
    /// </summary>
    public interface IModule
    {
        /// <summary>
        /// Registers the module types
        /// </summary>
        /// <param name="containerRegistry"></param>
        /// <returns></returns>
        Task RegisterTypesAsync(IContainerRegistry containerRegistry);

        /// <summary>
        /// Initializes the module.
        /// </summary>
        /// <param name="containerProvider"></param>
        void Initialize(IContainerProvider containerProvider);
    }
}
