/*
 * Stores one snapshot of an entity list per server, user, entity filter and root as an encrypted
 * file, and reads it back. Saving serializes an EntityListCacheEntity to XML with the
 * DataContractSerializer, encodes it as UTF-8 and passes the bytes to the file storage provider
 * for encryption; reading reverses these steps. The per-root save, get and delete build their path
 * with GetFilePath, so the same arguments always address the same file. The server-level delete
 * addresses the folder prefix shared by all of that server's files.
 */
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core;
using Lantedor.ScMobile.Core.Entities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;

namespace Lantedor.ScMobile.Core.Common
{
    /// <summary>
    /// The XML uses the contract and member names set here, so renaming a property keeps old cache
    /// files readable but changing a Name value does not. KnownType lets the serializer write and
    /// read EntityDal instances held through the IEntityDal-typed Children.
    /// </summary>
    [DataContract(Name = "EntityListCacheEntity", Namespace = "")]
    [KnownType(typeof(EntityDal))]
    public class EntityListCacheEntity
    {
        [DataMember(Name = "LastSaveTimeStamp")]
        public DateTime LastSaveTimestamp { get; set; }

        [DataMember(Name = "Children")]
        public IEnumerable<IEntityDal> Children { get; set; }

        [DataMember(Name = "TotalEntities")]
        public int TotalEntities { get; set; }

        [DataMember(Name = "EntityTypes")]
        public IEnumerable<EntityTypeDal> EntityTypes { get; set; }
    }

    /// <summary>
    ///     Default encrypted implementation that will store and fetch a list of entities into an encrypted XML file.
    /// </summary>
    public class EntityListCacheRepository : IEntityListCacheRepository
    {
        /// <summary>
        /// Top folder of every cache path.
        /// </summary>
        private const string EntityListCacheRootDirectory = "EntityCache";

        [Dependency]
        private IFileStorageProvider FileStorageProvider { get; set; }

        /// <inheritdoc />
        public EntityListCacheRepository()
        {
            // Fills FileStorageProvider, which every method uses.
            this.ResolveAllDependencies();
        }

        /// <inheritdoc />
        public bool DeleteEntityListCacheRootLevel(Guid serverId, string username, IEnumerable<EntityTypeDal> entityFilter, Guid root)
        {
            if (string.IsNullOrEmpty(username))
            {
                throw new ArgumentNullException("username");
            }

            if (entityFilter == null)
            {
                throw new ArgumentNullException("entityFilter");
            }

            var filePath = this.GetFilePath(serverId, username.ToLowerInvariant(), entityFilter, root);
            return this.FileStorageProvider.Remove(filePath);
        }

        /// <inheritdoc />
        public bool DeleteEntityListCacheServerLevel(Guid serverId)
        {
            // Gives EntityCache/<serverId as 32 hex digits without hyphens>, the common prefix of
            // every path GetFilePath builds for that server.
            var filePath = Path.Combine(EntityListCacheRootDirectory, serverId.ToString("N"));
            return this.FileStorageProvider.Remove(filePath);
        }

        /// <inheritdoc />
        public EntityListCacheEntity GetEntityCacheData(Guid serverId, string username, Guid root, IEnumerable<EntityTypeDal> entityFilter)
        {
            if (string.IsNullOrEmpty(username))
            {
                throw new ArgumentNullException("username");
            }

            if (entityFilter == null)
            {
                throw new ArgumentNullException("entityFilter");
            }

            var filePath = this.GetFilePath(serverId, username.ToLowerInvariant(), entityFilter, root);
            // A null result is treated as a cache miss.
            var fileBytes = this.FileStorageProvider.LoadAndDecrypt(filePath);

            if (fileBytes == null)
            {
                // Cache miss
                Logger.TraceDebug("EntityListCacheRepository miss, parent=" + root.ToString("D"));
                return null;
            }

            // Cache hit
            try
            {
                Logger.TraceDebug("EntityListCacheRepository hit, parent=" + root.ToString("D"));
                // Any parse error is logged and returned as null, the same as a miss, so callers
                // cannot tell a corrupt file from an absent one.
                return SerializationHelper.ParseXml<EntityListCacheEntity>(Encoding.UTF8.GetString(fileBytes, 0, fileBytes.Length), SerializerType.DataContractSerializer);
            }
            catch (Exception e)
            {
                Logger.TraceError("EntityListCacheRepository error: " + e.Message);
                return null;
            }
        }

        /// <inheritdoc />
        public bool SaveEntityListCache(Guid serverId, string username, Guid root, IEnumerable<EntityTypeDal> entityFilter, EntityListCacheEntity entityListCache)
        {
            if (string.IsNullOrEmpty(username))
            {
                throw new ArgumentNullException("username");
            }

            if (entityFilter == null)
            {
                throw new ArgumentNullException("entityFilter");
            }

            if (entityListCache == null)
            {
                throw new ArgumentNullException("entityListCache");
            }

            var filePath = this.GetFilePath(serverId, username.ToLowerInvariant(), entityFilter, root);

            // Serialize the top level page
            var serializedObject = SerializationHelper.ToXml(entityListCache, SerializerType.DataContractSerializer).ToString();
            var file = Encoding.UTF8.GetBytes(serializedObject);

            return this.FileStorageProvider.SaveWithEncryption(filePath, file);
        }

        /// <summary>
        /// Builds EntityCache/serverId/username/filter/root, with both Guids in "N" format and the
        /// filter elements joined by "." through their ToString. The same types listed in a
        /// different order give a different path and therefore a separate file.
        /// </summary>
        private string GetFilePath(Guid serverId, string username, IEnumerable<EntityTypeDal> entityFilter, Guid root)
        {
            return Path.Combine(Path.Combine(Path.Combine(Path.Combine(
                EntityListCacheRootDirectory,
                serverId.ToString("N")),
                username.ToLowerInvariant()),
                string.Join(".", entityFilter)),
                root.ToString("N"));
        }
    }
}
