/*
 * Declares thumbnail image storage as byte arrays keyed by server and entity id, with bulk
 * deletion per server.
 */
using Lantedor.Mobile.Core.Messaging;
using System;

namespace Lantedor.ScMobile.Core.Common
{
    public interface IThumbnailProvider
    {
        bool TryAddUpdateThumbnail(Guid serverId, Guid entityId, byte[] thumbnail);

        bool TryDeleteAllThumbnailsForServer(Guid serverId);

        byte[] GetThumbnail(Guid serverId, Guid entityId);

        IMessageBus MessageBus { get; }
    }
}
