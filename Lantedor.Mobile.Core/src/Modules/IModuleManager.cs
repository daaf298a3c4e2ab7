namespace Lantedor.Mobile.Core.Modules
{
    /// <summary>
    /// Manages the Modules within a Maui Prism Application.
    /// </summary>
    public interface IModuleManager
    {
        /// <summary>
        /// Loads and Initializes the specified Module.
        /// </summary>
        /// <param name="moduleInfo"></param>
        void LoadModule(ModuleInfo moduleInfo);
    }
}
