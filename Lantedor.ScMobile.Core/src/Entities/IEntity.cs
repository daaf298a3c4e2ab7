using Lantedor.Mobile.Core.Messaging;
using System;

namespace Lantedor.ScMobile.Core.Entities
{
    /// <summary>
    /// Interface for all Entities in the network
    /// </summary>
    public interface IEntity
    {
        /// <summary>
        /// Gets or sets the GUIDs.
        /// </summary>
        /// <value>
        /// The GUIDs.
        /// </value>
        Guid Guid { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is synchronized.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is synchronized; otherwise, <c>false</c>.
        /// </value>
        bool IsSynchronized { get; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        string Name { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is shared.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is shared; otherwise, <c>false</c>.
        /// </value>
        bool IsShared { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is shared override.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is shared override; otherwise, <c>false</c>.
        /// </value>
        bool IsSharedOverride { get; }

        /// <summary>
        /// Gets the type of the entity.
        /// </summary>
        /// <value>
        /// The type of the entity.
        /// </value>
        EntityType EntityType { get; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="IEntity" /> can have children.
        /// </summary>
        /// <value>
        /// <c>true</c> if this <see cref="IEntity" /> can have children; otherwise, <c>false</c>.
        /// </value>
        bool CanHaveChildren { get; }
    }

}
