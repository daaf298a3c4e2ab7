using System.Reflection;

namespace Lantedor.Mobile.Core.IoC
{
    public static class DependencyBuilderExtensions
    {
        /// <summary>
        /// Fills every property marked [Dependency], public or not, from DependencyResolver.Container.
        /// </summary>
        public static void ResolveAllDependencies(this object instance) {
            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            // DeclaredOnly lists only each type's own properties. Walking up the base types is
            // what reaches private properties declared in base classes.
            for (var type = instance.GetType(); type != null; type = type.BaseType) {
                foreach (var property in type.GetProperties(flags | BindingFlags.DeclaredOnly)) {
                    // Marked properties without a setter are skipped. With inherit true, an
                    // attribute on an overridden base property also counts.
                    if (property.IsDefined(typeof(DependencyAttribute), true) && property.CanWrite) {
                        property.SetValue(instance, DependencyResolver.Container.ResolveType(property.PropertyType));
                    }
                }
            }
        }
    }
}
