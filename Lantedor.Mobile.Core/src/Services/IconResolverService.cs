/*
 * Asks the aggregated IIconResolver instances for an icon for a target, returning either the first
 * hit by priority or every hit.
 */
using Lantedor.Client.Enums;
using Lantedor.Mobile.Core.Events;

namespace Lantedor.Mobile.Core.Services
{
    internal class IconResolverService : AggregatedService<IIconResolver>, IIconResolverService
    {
        public IconResolverService(
            AggregatedServiceAddedEvent aggregatedServiceAddedEvent,
            IServiceLocator serviceLocator)
            : base(aggregatedServiceAddedEvent, serviceLocator)
        {
        }

        /// <summary>
        /// Resolvers run from the highest Priority down and stop at the first non-null result. With
        /// priorities 10 and 5, where 10 returns null, the icon from 5 is returned. Resolvers with
        /// equal priorities keep their item order.
        /// </summary>
        public async Task<Icons?> GetFirstIconAsync(object sender, object target)
        {
            // A null target yields Icons.None, while no resolver match yields null.
            if (target is null) return Icons.None;

            foreach (IIconResolver iconResolver in AggregatedServiceItems.OrderByDescending(iconResolver => iconResolver.Priority))
            {
                Icons? icon = await iconResolver.ResolveAsync(target);
                if (icon.HasValue)
                {
                    return icon.Value;
                }
            }
            return null;
        }

        public async Task<IEnumerable<Icons>> GetIconsAsync(object sender, object target)
        {
            Icons icon;
            List<Icons> icons = [];
            // Here every resolver is asked, without priority ordering, and duplicate icons are
            // kept.
            foreach (IIconResolver iconResolver in AggregatedServiceItems)
            {
                if (await iconResolver.ResolveAsync(target) is Icons value)
                {
                    icon = value;
                    icons.Add(icon);
                }
            }
            return icons;
        }
    }
}
