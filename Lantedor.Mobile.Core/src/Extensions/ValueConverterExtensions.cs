/*
 * Lets single and multi value converters resolve services from the shared container. The converter
 * argument is ignored, and both overloads call the same private resolver.
 */
namespace Lantedor.Mobile.Core.Extensions
{
    public static class ValueConverterExtensions
    {
        public static T GetService<T>(this Microsoft.Maui.Controls.IValueConverter valueConverter) =>
            GetService<T>();

        public static T GetService<T>(this Microsoft.Maui.Controls.IMultiValueConverter valueConverter) =>
            GetService<T>();

        static T GetService<T>()
        {
            return Container.InstanceResolver.Resolve<T>();
        }
    }
}
