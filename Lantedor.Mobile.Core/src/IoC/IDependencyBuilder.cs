namespace Lantedor.Mobile.Core.IoC
{
    /// <summary>
    /// Dependency resolution utilities
    /// </summary>
    public interface IDependencyBuilder
    {
        /// <summary>
        /// Reads all the attributes of an instance to resolve dependencies and fill the associated properties.
        /// </summary>
        void ResolveAllDependencies(object instance);
    }
}
