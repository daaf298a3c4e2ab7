using Lantedor.ScMobile.Core.Entities;
using System;
using System.Threading.Tasks;

namespace Lantedor.ScMobile.Core.Common
{
    /// <summary>
    /// Steps to the neighbouring entity in a cached list under a root.
    /// </summary>
    public interface IEntityNavigationListHelper
    {
        /// <summary>
        /// Clears the cache since the source may have changed.
        /// </summary>
        /// <param name="root">The root.</param>
        void ClearCache(Guid root);

        /// <summary>
        /// Clears all roots, unlike ClearCache, which clears one.
        /// </summary>
        void ClearAllCachedEntities();

        /// <summary>
        /// Gets the next entity in a asynchronous manner.
        /// </summary>
        /// <param name="root">The root.</param>
        /// <param name="entity">The entity.</param>
        Task<IEntity> GetNextEntityAsync(Guid root, IEntity entity);

        /// <summary>
        /// Gets the previous entity in a asynchronous manner.
        /// </summary>
        /// <param name="root">The root.</param>
        /// <param name="entity">The entity.</param>
        Task<IEntity> GetPreviousEntityAsync(Guid root, IEntity entity);
    }
}
