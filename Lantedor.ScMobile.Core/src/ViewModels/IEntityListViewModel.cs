/*
 * Declares a paged, cancellable entity list under a Root, filtered by entity type, with a page
 * size, a total count and a cache update handler. Its clearing methods erase the cache as well
 * unless false is passed.
 */
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.RestCommands.Xml;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lantedor.ScMobile.Core.ViewModels
{
    /// <summary>
    /// This object provides an in-memory list of entities based on a supplied root version.
    /// </summary>
    public interface IEntityListViewModel : IDisposable
    {
        IList<IEntity> Entities { get; }

        IList<EntityType> EntityFilter { get; }

        EventHandler<EntityListCacheUpdatedNotification> EntityCacheUpdatedHandler { get; set; }

        bool CallInProgress { get; }

        bool CallWasCancelled { get; }

        int PageSize { get; set; }

        Guid Root { get; set; }

        int TotalEntities { get; }

        /// <summary>
        /// Every parameter is optional, so a bare call loads from index 0 with no search text and
        /// no request id.
        /// </summary>
        Task<RestApiCommandResult<ListEntitiesCommandResult>> LoadPageAsync(int start = 0, string search = null, string requestId = null);

        void Cancel();

        Task CancelAsync();

        void ClearEntities(bool eraseCache = true);

        void ClearAllEntities(bool eraseCache = true);        
    }
}
