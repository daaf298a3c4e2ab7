/*
 * Declares saved tile layout storage keyed by server and username, with add-or-update, listing,
 * and removal of one layout or of every layout for a server.
 */
using Lantedor.Mobile.Core.Messaging;
using System;

namespace Lantedor.ScMobile.Core.Common
{
    public interface ISavedTileLayoutsProvider
    {
        void AddUpdateTileLayout(Guid serverId, string username, SavedTileLayoutModel savedTileLayout);

        System.Collections.Generic.IEnumerable<SavedTileLayoutModel> GetSavedTileLayouts(Guid serverId, string username);

        void RemoveAllSavedLayoutsForServer(Guid serverId);

        bool RemoveTileLayout(Guid serverId, string username, Guid layoutId);

        IMessageBus MessageBus { get; }
    }
}
