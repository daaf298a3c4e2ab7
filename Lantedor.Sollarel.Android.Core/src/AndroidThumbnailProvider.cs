namespace Lantedor.Sollarel.Android.Core
{
    using System;
    using System.IO;

    using global::Android.App;
    using global::Android.OS;

    using Lantedor.Mobile.Core.Diagnostics;
    using Lantedor.Mobile.Core.IoC;
    using Lantedor.Mobile.Core.Messaging;
    using Lantedor.Mobile.Core.Security;
    using Lantedor.ScMobile.Core.Common;
    using Lantedor.Sollarel.Android.Core.CompatibilityExtensions;

    /// <summary>
    /// Provides access to thumbnails stored on local private store.
    /// </summary>
    public class AndroidThumbnailProvider : IThumbnailProvider
    {
        /// <summary>
        /// Writes are refused unless more than 100 MiB (104,857,600 bytes) is free, which keeps the
        /// cache from filling the device.
        /// </summary>
        private const long MinSpaceAvailableToAddThumbnail = 100L * 1024L * 1024L; // 100mb.
        private const string ThumbnailRootDirectory = "Thumbnails";
        private const string ThumbnailExtension = ".jpg";
        /// <summary>
        /// This is null when construction failed; every public method must then return null or
        /// false instead of touching the disk.
        /// </summary>
        private readonly string m_thumbnailsPath;
        /// <summary>
        /// A single lock serializes every read, write and delete on the thumbnail tree.
        /// </summary>
        private readonly object m_lock = new object();
        private readonly object m_lockMessageBus = new object();
        private IMessageBus m_messageBus;
        private bool m_messageBusInitialized;
        private readonly IAesProvider m_aesProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="AndroidThumbnailProvider"/> class.
        /// </summary>
        public AndroidThumbnailProvider()
        {
            try
            {
                // Files live in app-private internal storage and are also encrypted at rest.
                string internalFilesDir = Application.Context.FilesDir.AbsolutePath;
                this.m_thumbnailsPath = Path.Combine(internalFilesDir, ThumbnailRootDirectory);
                this.m_aesProvider = DependencyResolver.Container.Resolve<IAesProvider>();
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex);
                this.m_thumbnailsPath = null;
                this.m_aesProvider = null;
            }
        }

        /// <summary>
        /// Gets message bus.
        /// </summary>
        /// <value>
        /// The message bus.
        /// </value>
        public IMessageBus MessageBus
        {
            get
            {
                // The bus is resolved once, lazily, with double-checked locking. If resolution
                // fails, the flag is still set, so the lookup is never retried and events are
                // silently dropped.
                if (!this.m_messageBusInitialized)
                {
                    lock (this.m_lockMessageBus)
                    {
                        if (!this.m_messageBusInitialized)
                        {
                            var bus = this.m_messageBus;
                            if (DependencyResolver.Container.TryResolve(out bus))
                            {
                                this.m_messageBus = bus;
                            }

                            this.m_messageBusInitialized = true;
                        }
                    }
                }

                return this.m_messageBus;
            }
        }

        /// <summary>
        /// Gets the thumbnail for the given entity id.
        /// </summary>
        /// <param name="serverId">Server where the entity lives.</param>
        /// <param name="entityId">Entity for which to retrieve the thumbnail.</param>
        /// <returns>Bytes of the thumbnail, null if thumbnail doesn't exist.</returns>
        public byte[] GetThumbnail(Guid serverId, Guid entityId)
        {
            lock (this.m_lock)
            {
                // Setup failed, so every thumbnail is treated as missing.
                if (this.m_thumbnailsPath == null || this.m_aesProvider == null)
                {
                    return null;
                }

                // Get the server directory in which the thumbnail should live.
                var serverIdAsString = serverId.ToString("N");
                var serverDirectory = Path.Combine(this.m_thumbnailsPath, serverIdAsString);

                // Get the thumbnail's location
                var thumbnailFileName = entityId.ToString("N") + ThumbnailExtension;
                var thumbnailPath = Path.Combine(serverDirectory, thumbnailFileName);

                // Check if the thumbnail exists
                if (!File.Exists(thumbnailPath))
                {
                    // Not Found
                    return null;
                }

                // Open the thumbnail's file, decrypt and return the content
                var thumbnailEncryptedBytes = File.ReadAllBytes(thumbnailPath);
                // Decryption errors are not caught here and propagate to the caller.
                return this.m_aesProvider.DecryptBytes(thumbnailEncryptedBytes);
            }
        }

        /// <summary>
        /// Adds the or update the thumbnail for the given entity id.
        /// </summary>
        /// <param name="serverId">Server where the entity lives.</param>
        /// <param name="entityId">Entity for which to add/update the thumbnail.</param>
        /// <param name="thumbnail">Thumbnail.</param>
        /// <returns>
        /// True if success
        /// </returns>
        public bool TryAddUpdateThumbnail(Guid serverId, Guid entityId, byte[] thumbnail)
        {
            lock (this.m_lock)
            {
                try
                {
                    // Null checks come first so a failed setup returns false without querying free
                    // space.
                    if (this.m_thumbnailsPath == null || !EnoughFreeSpace() || this.m_aesProvider == null)
                    {
                        return false;
                    }

                    // Get the thumbnail's new location.
                    var serverDirectory = this.EnsurePathForServerThumbnailsIsCreated(serverId);
                    var thumbnailFileName = entityId.ToString("N") + ThumbnailExtension;
                    var thumbnailPath = Path.Combine(serverDirectory, thumbnailFileName);

                    // Encrypt and write thumbnails (even if it doesn't exist, write it)
                    byte[] thumbnailEncryptedBytes = this.m_aesProvider.EncryptBytes(thumbnail);
                    // Plaintext is encrypted first and WriteAllBytes replaces any existing file
                    // for the same entity.
                    File.WriteAllBytes(thumbnailPath, thumbnailEncryptedBytes); // Overwrite existing thumbnail.

                    // Subscribers receive the unencrypted bytes. The event is raised only after
                    // the write has succeeded.
                    this.RaiseThumbnailAddedOrUpdatedEvent(serverId, entityId, thumbnail);

                    return true;
                }
                catch (Exception ex)
                {
                    Logger.TraceError(
                        "Error adding/updating thumbnail for server id: {0}, camera id: {1}. Error: {2}",
                        serverId,
                        entityId,
                        ex.ToString());
                    return false;
                }
            }
        }

        /// <summary>
        /// Tries the delete all thumbnails for server.
        /// </summary>
        /// <param name="serverId">The server id whose thumbnails will be deleted.</param>
        /// <returns>
        ///   <c>True</c>, if trying to remove all server thumnails succeed.
        /// </returns>
        public bool TryDeleteAllThumbnailsForServer(Guid serverId)
        {
            lock (this.m_lock)
            {
                try
                {
                    // Get the server directory in which the thumbnail lives.
                    var serverIdAsString = serverId.ToString("N");
                    // Combining with a null root throws. The catch turns that into false, as it
                    // also does when the directory does not exist.
                    var serverDirectory = Path.Combine(this.m_thumbnailsPath, serverIdAsString);

                    Directory.Delete(serverDirectory, true);
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.TraceError("Error deleting thumbnails for server id: {0}. Error: {1}", serverId, ex.ToString());
                    return false;
                }
            }
        }

        private static bool EnoughFreeSpace()
        {
            var stat = new StatFs(Application.Context.FilesDir.AbsolutePath);

            long blockSize = stat.GetCompatBlockSize();
            long freeBlocks = stat.GetCompatAvailableBlocks();

            // The product is taken in long arithmetic, so large volumes do not overflow. Example:
            // 4096-byte blocks × 30,000 free is about 117 MiB, which passes the check.
            return (freeBlocks * blockSize) > MinSpaceAvailableToAddThumbnail;
        }

        private string EnsurePathForServerThumbnailsIsCreated(Guid serverId)
        {
            this.EnsureRootThumbnailDirectoryIsCreated();

            var serverIdAsString = serverId.ToString("N");
            var serverDirectory = Path.Combine(this.m_thumbnailsPath, serverIdAsString);

            // Create the server directory if it doesn't exist
            if (!Directory.Exists(serverDirectory))
            {
                Directory.CreateDirectory(serverDirectory);
            }

            return serverDirectory;
        }

        private void EnsureRootThumbnailDirectoryIsCreated()
        {
            if (!Directory.Exists(this.m_thumbnailsPath))
            {
                Directory.CreateDirectory(this.m_thumbnailsPath);
            }
        }

        private void RaiseThumbnailAddedOrUpdatedEvent(Guid serverId, Guid entityId, byte[] thumbnailBytes)
        {
            IMessageBus bus;
            lock (this.m_lockMessageBus)
            {
                // The property is read, so the bus is resolved on first use if needed.
                // The call runs under m_lock, taken by the caller.
                bus = this.MessageBus;
            }

            if (bus != null)
            {
                bus.Publish(new ThumbnailAddedOrUpdatedMessage(this, serverId, entityId, thumbnailBytes));
            }
        }
    }
}
