using Lantedor.Mobile.Core.Cache;
using Lantedor.Client.Enums;

namespace Lantedor.Mobile.Core.Services
{
    /// <summary>
    /// Base class for providing a base icon resolver.
    /// </summary>
    public abstract class IconResolverBase : IIconResolver
    {
        /// <summary>
        /// The highest priority value for resolving icons.
        /// </summary>
        public const int HighestPriority = int.MaxValue;

        /// <summary>
        /// The lowest priority value for resolving icons.
        /// </summary>
        public const int LowestPriority = int.MinValue;

        /// <summary>
        /// Gets the priority of the icon resolver.
        /// </summary>
        public int Priority { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="IconResolverBase"/> class with the specified priority.
        /// </summary>
        /// <param name="priority">The priority of the icon resolver.</param>
        protected IconResolverBase(int priority)
        {
            // GetFirstIconAsync asks resolvers from the highest value down. A resolver at
            // HighestPriority (int.MaxValue) wins over any other that returns an icon, and
            // LowestPriority (int.MinValue) is asked last. Equal priorities keep their
            // AggregatedServiceItems order because OrderByDescending is a stable sort.
            Priority = priority;
        }

        /// <summary>
        /// Asynchronously resolves an icon for the specified target.
        /// </summary>
        /// <param name="target">The target object for which to resolve an icon.</param>
        /// <returns>A task representing the asynchronous operation, with a nullable <see cref="Icons"/> result.</returns>
        public abstract Task<Icons?> ResolveAsync(object target);

        /// <summary>
        /// Cache options for low priority cache entries.
        /// </summary>
        protected static readonly InMemoryCacheEntryOptions LowPriorityCacheOptions =
            new InMemoryCacheEntryOptions().SetPriority(InMemoryCacheItemPriority.Low);
    }
}
