using System;
using System.IO;
using Android.App;
using Android.OS;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core.Common;


namespace Lantedor.ScMobile.Android.Core.Common
{
    /// <summary>
    /// Thumbnail provider on android platform.
    /// It stores the thumbnails in a folder, with different subfolders per server.
    /// </summary>
    public class AndroidThumbnailProvider : IThumbnailProvider
    {
        #region Constant Members

        /// <summary>
        /// Minimal space that must be available in application directory in order to add a thumbnail.
        /// </summary>
        private const long MinSpaceAvailableToAddThumbnail = 100 * 1024 * 1024;

        /// <summary>
        /// Root thumbnail directory.
        /// </summary>
        private const string ThumbnailRootDirectory = "Thumbnails";

        #endregion

        #region Members

        /// <summary>
        /// Lock on all public methods and private functions.
        /// </summary>
        private readonly object m_lock = new object();

        /// <summary>
        /// Lock on the property MessageBus.
        /// </summary>
        private readonly object m_lockMessageBus = new object();

        /// <summary>
        /// Path to the thumbnails of the currently connected server.
        /// </summary>
        private readonly string m_thumbnailsPath;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the message bus.
        /// </summary>
        /// <value>The message bus.</value>
        public IMessageBus MessageBus
        {
            get
            {
                if (!m_messageBusInitialized)
                {
                    lock (m_lockMessageBus)
                    {
                        if (!m_messageBusInitialized)
                        {
                            IMessageBus messageBus = m_messageBus;
                            if (DependencyResolver.Container.TryResolve(out messageBus))
                            {
                                m_messageBus = messageBus;
                            }
                            m_messageBusInitialized = true;
                        }
                    }
                }
                return m_messageBus;
            }
        }

        private IMessageBus m_messageBus;
        private bool m_messageBusInitialized;

        #endregion

        #region Construction

        /// <summary>
        /// Constructors.
        /// </summary>
        public AndroidThumbnailProvider()
        {
            // Get the path where the thumbnails to be stored
            var appFolder = Application.Context.FilesDir.AbsolutePath;
            m_thumbnailsPath = Path.Combine(appFolder, ThumbnailRootDirectory);
        }

        #endregion

        #region Public Methods

        /// <see cref="IThumbnailProvider.GetThumbnail"/>
        public byte[] GetThumbnail(Guid serverId, Guid entityId)
        {
            lock (m_lock)
            {
                var path = Path.Combine(Path.Combine(m_thumbnailsPath, serverId.ToString("N")), entityId.ToString("N") + ".jpg");

                return File.Exists(path) ? File.ReadAllBytes(path) : null;
            }
        }

        /// <see cref="IThumbnailProvider.TryAddUpdateThumbnail"/>
        public bool TryAddUpdateThumbnail(Guid serverId, Guid entityId, byte[] thumbnail)
        {
            lock (m_lock)
            {
                try
                {
                    // Check if we have enough space available to add this thumbnail
                    if (!EnoughFreeSpace())
                    {
                        return false;
                    }

                    var thumbnailPath = Path.Combine(EnsurePathForServerThumbnailsIsCreated(serverId), entityId.ToString("N") + ".jpg");

                    // Create the thumbnail on the file system
                    File.WriteAllBytes(thumbnailPath, thumbnail);
                    RaiseThumbnailAddedOrUpdatedEvent(serverId, entityId, thumbnail);
                    return true;
                }
                catch (Exception e)
                {
                    Logger.TraceError("Error adding/updating thumbnail for server id: {0}, camera id: {1}. Error: {2}", serverId, entityId, e);
                    return false;
                }
            }
        }

        /// <see cref="IThumbnailProvider.TryDeleteAllThumbnailsForServer"/>
        public bool TryDeleteAllThumbnailsForServer(Guid serverId)
        {
            lock (m_lock)
            {
                try
                {
                    Directory.Delete(Path.Combine(m_thumbnailsPath, serverId.ToString("N")), true);
                    return true;
                }
                catch (Exception e)
                {
                    Logger.TraceError("Error deleting thumbnails for server id: {0}. Error: {1}", serverId, e);
                    return false;
                }
            }
        }
        #endregion

        #region Private Methods
        private static bool EnoughFreeSpace()
        {
            var stat = new StatFs(Application.Context.FilesDir.AbsolutePath);
            var blockCount = stat.AvailableBlocks;
            var blockSize = stat.BlockSize;
            return (long) blockCount*(long) blockSize > MinSpaceAvailableToAddThumbnail;
        }

        /// <summary>
        /// Ensures the thumbnail folder for a server is created, in order to store the corresponding camera thumbnails.
        /// </summary>
        /// <param name="serverId">The server ID.</param>
        /// <returns>Path to store the thumbnails on the file system</returns>
        private string EnsurePathForServerThumbnailsIsCreated(Guid serverId)
        {
            EnsureRootThumbnailDirectoryIsCreated();

            var path = Path.Combine(m_thumbnailsPath, serverId.ToString("N"));
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }

        /// <summary>
        /// Makes sure the root thumbnail directory exists, as we always save thumbnails at least one folder in.
        /// </summary>
        private void EnsureRootThumbnailDirectoryIsCreated()
        {
            if (!Directory.Exists(m_thumbnailsPath))
            {
                Directory.CreateDirectory(m_thumbnailsPath);
            }
        }

        private void RaiseThumbnailAddedOrUpdatedEvent(Guid serverId, Guid entityId, byte[] thumbnailBytes)
        {
            IMessageBus messageBus;
            lock (m_lockMessageBus)
            {
                messageBus = MessageBus;
            }
            if (messageBus != null)
            {
                messageBus.Publish(new ThumbnailAddedOrUpdatedMessage(this, serverId, entityId, thumbnailBytes));
            }
        }
        #endregion
    }
}
