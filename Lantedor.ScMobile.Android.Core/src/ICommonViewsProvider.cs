/*
 * Resolves a navigation hook name to a view Type by reflection. It searches only the properties
 * declared on ICommonViewsProvider for the first whose NavigationHookAttribute Name equals the
 * hook, ignoring case, then calls that getter on the given provider. It returns null when nothing
 * matches, when the value is not a Type, or when the getter throws, in which case the exception is
 * logged.
 */
namespace Lantedor.ScMobile.Android.Core
{
    using System;
    using System.Linq;
    using Lantedor.Mobile.Core.Diagnostics;
    using Lantedor.Mobile.Core.IoC;
    using System.Reflection;

    public static class CommonViewsProviderExtension
    {
        public static Type GetViewFromNavigationHook(this ICommonViewsProvider that, string navigationHook)
        {
            var property = typeof(ICommonViewsProvider).GetProperties().Where(p => p.GetCustomAttribute<NavigationHookAttribute>() != null && p.GetCustomAttribute<NavigationHookAttribute>().Name.Equals(navigationHook, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
            if (property != null)
            {
                var method = property.GetGetMethod();
                try
                {
                    return method.Invoke(that, null) as Type;
                }
                catch (Exception e)
                {
                    var logger = DependencyResolver.Container.Resolve<ILogger>();
                    logger.TraceError(e);
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
    }

    public class NavigationHookAttribute : Attribute
    {
        public string Name
        {
            get;
            set;
        }
    }
}
