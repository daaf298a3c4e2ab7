using System;

namespace Lantedor.Mobile.Core.Notifications
{
    /// <summary>
    /// Describes a delivered notification; only Id is settable, and the other values are read-only.
    /// </summary>
    public interface INotification
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        string Id { get; set; }

        /// <summary>
        /// The title of the notification
        /// </summary>
        string Title { get; }

        /// <summary>
        /// The description of the notification
        /// </summary>
        string Description { get; }

        /// <summary>
        /// The notification delivered date
        /// </summary>
        DateTime Delivered { get; }
    }
}
