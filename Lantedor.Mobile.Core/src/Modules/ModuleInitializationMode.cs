namespace Lantedor.Mobile.Core.Modules
{
    /// <summary>
    /// Specifies when the module should be initialized as provided with the `[ModuleOption]` Attribute.
    /// </summary>
    public enum ModuleInitializationMode
    {
        /// <summary>
        /// Only initializes the module when the navigation system specifies the module which its associated assembly should be loaded.
        /// </summary>
        OnDemand = 0,

        /// <summary>
        /// Initializes the module when the container is initialized.
        /// </summary>
        /// <remarks>
        /// You should not attempt to call PageNavigationService from this code.
        /// </remarks>
        WhenAvailable = 1
    }
}
