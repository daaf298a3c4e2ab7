using System;
using System.Collections.Generic;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.ScMobile.Core.RestCommands
{
    /// <summary>
    /// Command to retrieve the list of entities of an area.
    /// </summary>
    public class ListAreaEntitiesCommand : ListEntitiesCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ListAreaEntitiesCommand"/> class.
        /// </summary>
        /// <param name="connectionInfo">The information needed to set the connection to ssp</param>
        /// <param name="count">The maximum requested number of entities </param>
        /// <param name="start">The starting index of the entities</param>
        /// <param name="guid">The guid of the area for which the entities are to be retrieved from</param>
        /// <param name="typeFilter">The list of entity types to filter the results</param>
        /// <param name="searchFilter">The complete or partial name of the entity to retrieve</param>
        public ListAreaEntitiesCommand(ConnectionInfo connectionInfo, int count, int start, Guid guid, ICollection<EntityType> typeFilter, string searchFilter) : base(count, start, guid, "Areas/{0}/Entities", typeFilter, searchFilter, connectionInfo)
        {
        }
    }
}
