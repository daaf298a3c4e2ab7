using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.ScMobile.Core
{
    public class EntityListCacheModel
    {
        public DateTime LastSaveTimestamp { get; set; }
        public IEnumerable<IEntity> Children { get; private set; }
        public int TotalEntities { get; private set; }
        public IEnumerable<EntityType> EntityTypes { get; private set; }

        /// <summary>
        /// TotalEntities is stored as given and can differ from the count of Children, so a cached
        /// page can report the full list size.
        /// </summary>
        public EntityListCacheModel(int totalEntities, IEnumerable<IEntity> children, IEnumerable<EntityType> entityTypes)
        {
            // Children keeps the caller's sequence without copying, so later changes to it show
            // through.
            TotalEntities = totalEntities;
            Children = children;

            // Sort the entity types prior to save so they do not need to be resorted at read time.
            EntityTypes = EntityTypes = entityTypes.OrderBy(e => e).ToArray();
        }
    }
}
