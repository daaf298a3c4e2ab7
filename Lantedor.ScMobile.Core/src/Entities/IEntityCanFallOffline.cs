using System.ServiceModel;

namespace Lantedor.ScMobile.Core.Entities
{
    /// <summary>
    /// Entities that fall offline must implement this extended interface
    /// </summary>
    [ServiceContract(Namespace = "")]
    [ServiceKnownType(typeof(Door))]
    [ServiceKnownType(typeof(Camera))]
    public interface IEntityCanFallOffline : IEntity
    {
        /// <summary>
        /// Gets or sets the Status of the entity.  (Ex. Offline, Online and Locked, Unlocked, Auto Unlocked, etc).
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        string Status { get; set; }

        /// <summary>
        /// Gets a value indicating whether the entity is online or offline.
        /// </summary>
        /// <value>
        /// <c>true</c> if the entity is online; otherwise, <c>false</c>.
        /// </value>
        bool IsOnline { get; }
    }

}
