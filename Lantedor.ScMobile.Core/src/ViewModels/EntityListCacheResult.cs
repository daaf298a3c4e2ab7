/*
 * Pairs a sequence of entities with a separate total count, both set only by the constructor.
 */
using System.Collections.Generic;
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.ScMobile.Core.ViewModels
{
    public class EntityListCacheResult
    {
        public IEnumerable<IEntity> Children { get; private set; }
        public int TotalEntities { get; private set; }

        /// <summary>
        /// The total is stored as given rather than counted from the children, so the two can
        /// differ.
        /// </summary>
        public EntityListCacheResult(int totalEntities, IEnumerable<IEntity> children)
        {
            TotalEntities = totalEntities;
            Children = children;
        }
    }
}
