/*
 * Holds a total entity count and a list of child entities. The constructor copies the given list,
 * so later changes to the caller's list do not show up here.
 */
using System.Collections.Generic;
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.ScMobile.Core
{
    public class EntityListCacheResult
    {
        public IList<IEntity> Children { get; private set; }
        public int TotalEntities { get; private set; }

        public EntityListCacheResult(int totalEntities, IList<IEntity> childEntities) {
            TotalEntities = totalEntities;
            Children = new List<IEntity>(childEntities);
        }
    }
}
