/*
 * Lists top-level entities by passing the fixed "Root/Entities" path and Guid.Empty to
 * ListEntitiesCommand. The path is used as-is, and paging and filters behave as in the base.
 */
using System.Collections.Generic;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.ScMobile.Core.RestCommands
{
    public class ListRootEntitiesCommand : ListEntitiesCommand
    {
        public ListRootEntitiesCommand(ConnectionInfo connectionInfo, int count, int start, ICollection<EntityType> typeFilter, string searchFilter)
            : base(count, start, System.Guid.Empty, "Root/Entities", typeFilter, searchFilter, connectionInfo)
        {
        }
    }
}
