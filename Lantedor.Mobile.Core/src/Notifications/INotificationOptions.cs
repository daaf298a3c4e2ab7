/*
 * Read-only description of a notification. It holds a title and description, click and history
 * flags, and two string dictionaries for click actions and extra data. It also carries separate
 * Android and iOS option objects.
 */
using System.Collections.Generic;

namespace Lantedor.Mobile.Core.Notifications
{
    public interface INotificationOptions
    {
        string Title { get; }

        string Description { get; }

        bool IsClickable { get; }

        bool ClearFromHistory { get; }

        IDictionary<string, string> ClickActions { get; }

        IDictionary<string, string> NotificationData { get; }

        IAndroidOptions AndroidOptions { get; }

        IiOSOptions iOSOptions { get; }

        bool AllowTapInNotificationCenter { get; }
    }
}
