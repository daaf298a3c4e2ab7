/*
 * Declares storage of favorite entities per server and user name, with add-or-update, listing, and
 * removal by one id, by many ids or for a whole server.
 */
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core.Entities;
using System;
using System.Collections.Generic;

namespace Lantedor.ScMobile.Core.Common
{
    public interface IFavoritesProvider
    {
        void AddUpdateFavorite(Guid serverId, string userName, IEntity entity);

        List<Favorite> GetFavorites(Guid serverId, string userName);

        void RemoveAllFavoritesForServer(Guid serverId);

        void RemoveFavorite(Guid serverId, string userName, Guid entityId);

        void RemoveFavorites(Guid serverId, string userName, IEnumerable<Guid> entityIds);

        IMessageBus MessageBus { get; }
    }
}
