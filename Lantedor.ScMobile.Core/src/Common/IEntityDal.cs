using System;

namespace Lantedor.ScMobile.Core.Common
{
    /// <summary>
    /// This interface was more or less copy from Entity, unfortunately sqlite does not support Linq2sql as well as multi inheritance,the interface act like a replacement to already existing Entity class.
    /// Each entity property is extend and standardize to fit the need of Entity Framework you can see table mapping in  <see cref="Database.CacheEntity"/>
    /// </summary>
    public interface IEntityDal
    {
        /// <summary>
        /// Gets a value indicating whether this <see cref="IEntityDal"/> can have children.
        /// </summary>
        bool CanHaveChildren { get; }
        /// <summary>
        /// Gets or sets the type of the entity.
        /// </summary>
        /// <value>
        /// The type of the entity.
        /// </value>
        EntityTypeDal EntityType { get; set; }
        /// <summary>
        /// Gets or sets the GUID.
        /// </summary>
        /// <value>
        /// The GUID.
        /// </value>
        Guid Guid { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is shared.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is shared; otherwise, <c>false</c>.
        /// </value>
        bool IsShared { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is shared override.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is shared override; otherwise, <c>false</c>.
        /// </value>
        bool IsSharedOverride { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is synchronized.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is synchronized; otherwise, <c>false</c>.
        /// </value>
        bool IsSynchronized { get; set; }
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        string Name { get; set; }
    }
}
