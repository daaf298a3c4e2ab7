using System;

namespace Lantedor.Mobile.Core.Notifications;

/// <summary>
/// Represents actions taken by the user for a notification.
/// </summary>
[Flags]
public enum NotificationAction
{
	/// <summary>
	/// No interaction was made by the user, the notification timedout.
	/// </summary>
	Timeout = 1,

	/// <summary>
	/// User clicked on the notification.
	/// </summary>
	Clicked = 2,

	/// <summary>
	/// The notification was dismissed by the user.
	/// NotificationClosed Event || UWP User manually dismissed notification
	/// </summary>
	Dismissed = 4,

	/// <summary>
	/// Notification closed when the application is on another view.
	/// </summary>
	ApplicationHidden = 8,

	/// <summary>
	/// The notification failed.
	/// </summary>
	Failed = 16,

	/// <summary>
	/// The notification was not displayed
	/// </summary>
	NotApplicable = 32
}
