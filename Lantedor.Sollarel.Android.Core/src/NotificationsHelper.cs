/*
 * Reads push-notification payloads for camera playback actions. The action type is stored under
 * MobileAppAction, and the camera details are stored as JSON under MobileAppActionParameters;
 * ExtractCameraDetails deserializes that JSON again on every call. ConvertNotificationDataToBundle
 * copies an incoming dictionary payload into an Android Bundle. ValidateNotificationData later
 * checks such a Bundle by running the individual getters in turn. Other helpers keep a
 * notification id counter and read login state through an IPersistentStore, check for Play
 * Services and cancel shown notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Gms.Common;
using Android.OS;
using Firebase.Iid;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Sollarel.Mobile.Core.Common;
using Android.App;
using Newtonsoft.Json;
using Lantedor.Sollarel.Android.Core.Notifications;
using static System.Enum;

namespace Lantedor.Sollarel.Android.Core
{
	public class NotificationsHelper
	{
		public const string IntentNotificationKey = "lantedor.mobile.notification";
		public static readonly string IntentExpiredRegistrationIdKey = "IntentExpiredRegistrationId";
		public static readonly string IntentResultDebugModeReceiverKey = "receiver";

		public static readonly string PrimaryChannel = "default";

		public static readonly string StoreDevUseKey = "DevNotificationsUsed";
		public static readonly string StoreExpiredDeviceRegistrationsKey = "ExpiredDeviceRegistrations";
		public static readonly string StoreNotificationCounterKey = "NotificationCounter";

		/// <summary>
		/// Only the playback action is mapped. Any other type logs a warning, leaves mappedData
		/// null and returns false.
		/// </summary>
		public static bool ConvertNotificationDataToBundle(IDictionary<string, string> notificationData, NotificationActionType actionType, out Bundle mappedData)
		{
			bool success = false;
			mappedData = null;
			if (actionType == NotificationActionType.playback)
			{
				success = ConvertCameraPlaybackDataToBundle(notificationData, out mappedData);
			}
			else
			{
				Logger.TraceWarning($"ConvertNotificationDataToBundle: Received unsupported notification action type {actionType}. Ignoring the message.");
			}
			return success;
		}

		/// <summary>
		/// Fails and leaves -1 when the parameters are missing or empty, or when the parsed
		/// AccountId is negative. An AccountId of 0 passes.
		/// </summary>
		public static bool GetCameraMotionAccountId(Bundle notificationData, out int accountId)
		{
			accountId = -1;
			bool success = false;
			var details = ExtractCameraDetails(notificationData.GetString("MobileAppActionParameters"));
			if (details != null)
			{
				accountId = details.AccountId;
				if (accountId >= 0)
				{
					success = true;
				}
				else
				{
					Logger.TraceWarning("GetCameraMotionAccountId: accountid is invalid");
				}
			}
			return success;
		}

		/// <summary>
		/// Succeeds whenever the JSON parses, even if CameraId comes out as Guid.Empty.
		/// </summary>
		public static bool GetCameraMotionCameraGuid(Bundle notificationData, out Guid cameraGuid)
		{
			cameraGuid = Guid.Empty;
			bool success = false;
			var details = ExtractCameraDetails(notificationData.GetString("MobileAppActionParameters"));
			if (details != null)
			{
				success = true;
				cameraGuid = details.CameraId;
			}
			return success;
		}

		/// <summary>
		/// On failure motionTime holds the current UTC time rather than a default, so callers must
		/// check the return value before using it.
		/// </summary>
		public static bool GetCameraMotionTime(Bundle notificationData, out DateTime motionTime)
		{
			bool success = false;
			motionTime = DateTime.UtcNow;
			var details = ExtractCameraDetails(notificationData.GetString("MobileAppActionParameters"));
			if (details != null)
			{
				success = true;
				motionTime = details.PlaybackSeekTimestampUtc;
			}
			return success;
		}

		/// <summary>
		/// Load here and Save in SaveCurrentNotificationIdCounter use the same
		/// StoreNotificationCounterKey, so the pair round-trips one int.
		/// </summary>
		public static int GetCurrentNotificationIdCounter(IPersistentStore persistentStore)
		{
			return persistentStore.Load<int>(StoreNotificationCounterKey);
		}

		/// <summary>
		/// The string is lowercased before Enum.TryParse, so a payload value of "Playback" or
		/// "PLAYBACK" maps to NotificationActionType.playback. A missing key gives unknown and
		/// false.
		/// </summary>
		public static bool GetNotificationActionType(Bundle notificationData, out NotificationActionType actionType)
		{
			string actionTypeString = notificationData.GetString("MobileAppAction");
			if (actionTypeString == null)
			{
				actionType = NotificationActionType.unknown;
				return false;
			}
			return TryParse(actionTypeString.ToLowerInvariant(), out actionType);
		}

		/// <summary>
		/// Applies the same lowercase mapping as the Bundle overload, but to the raw dictionary,
		/// testing for the key with ContainsKey.
		/// </summary>
		public static bool GetNotificationActionType(IDictionary<string, string> notificationData, out NotificationActionType actionType)
		{
			if (notificationData.ContainsKey("MobileAppAction"))
			{
				string actionTypeString = notificationData["MobileAppAction"];
				return TryParse(actionTypeString.ToLowerInvariant(), out actionType);
			}

			actionType = NotificationActionType.unknown;
			return false;
		}

		/// <summary>
		/// Any result other than ConnectionResult.Success, including states the user could resolve,
		/// counts as unavailable.
		/// </summary>
		public static bool IsPlayServicesAvailable(Context context)
		{
			if (GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(context) != ConnectionResult.Success)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Cancels every notification this app has posted through the system NotificationManager.
		/// </summary>
		public static void ClearAllNotifications(Context context)
		{
			NotificationManager notificationManager = (NotificationManager)context.GetSystemService(Service.NotificationService);
			
			notificationManager.CancelAll();
		}

		/// <summary>
		/// Null fields become empty strings first, so a credential counts as logged in only when
		/// both the decrypted mobile key and the username are non-empty.
		/// </summary>
		public static bool IsUserLoggedIn(IPersistentStore persistentStore)
		{
			SollarelCredential sollarelCredential = persistentStore.Load<SollarelCredential>(nameof(SollarelCredential));
			var mobileKey = sollarelCredential.DecryptedMobileKey ?? string.Empty;
			var username = sollarelCredential.Username ?? string.Empty;
			if (string.IsNullOrEmpty(mobileKey) ||
				string.IsNullOrEmpty(username))
			{
				return false;
			}

			return true;
		}

		public static void SaveCurrentNotificationIdCounter(IPersistentStore persistentStore, int counter)
		{
			persistentStore.Save(StoreNotificationCounterKey, counter);
		}

		/// <summary>
		/// The Bundle is created up front, so mappedData is non-null but may be empty when this
		/// returns false. Once the parameters parse, every payload entry is copied as a string, not
		/// only the camera fields.
		/// </summary>
		private static bool ConvertCameraPlaybackDataToBundle(IDictionary<string, string> notificationData, out Bundle mappedData)
		{
			bool success = false;
			mappedData = new Bundle();
			if (notificationData.ContainsKey("MobileAppActionParameters"))
			{
				CameraMessageDetails parameters = ExtractCameraDetails(notificationData["MobileAppActionParameters"]);
				if (parameters != null)
				{
					Logger.TraceInformation("Notification Received");
					foreach (var key in notificationData.Keys)
					{
						mappedData.PutString(key, notificationData[key]);
					}

					// Title, Message or MobileAppAction may be absent from the payload; they are
					// logged as empty in that case.
					Logger.TraceInformation("{0}: {1}", "Title", notificationData.ContainsKey("Title") ? notificationData["Title"] : string.Empty);
					Logger.TraceInformation("{0}: {1}", "Message", notificationData.ContainsKey("Message") ? notificationData["Message"] : string.Empty);
					Logger.TraceInformation("{0}: {1}", "MobileAppAction", notificationData.ContainsKey("MobileAppAction") ? notificationData["MobileAppAction"] : string.Empty);

					// These values come from the parsed JSON, not from separate payload keys.
					Logger.TraceInformation("AccountId {0}", parameters.AccountId.ToString());
					Logger.TraceInformation("CameraId {0}", parameters.CameraId.ToString());
					Logger.TraceInformation("PlaybackSeekTimestampUtc {0}", parameters.PlaybackSeekTimestampUtc.ToString());
					success = true;
				}
			}

			return success;
		}

		/// <summary>
		/// The &amp;&amp; chain stops at the first getter that fails, so later getters do not run.
		/// Each getter deserializes the JSON again, and the out values are discarded because only
		/// the combined result is used.
		/// </summary>
		public static bool ValidateNotificationData(Bundle notificationData)
		{
			var valid = true;
			valid = valid && GetNotificationActionType(notificationData, out NotificationActionType actionType);
			valid = valid && GetCameraMotionTime(notificationData, out DateTime motionTime);
			valid = valid && GetCameraMotionCameraGuid(notificationData, out Guid cameraGuid);
			valid = valid && GetCameraMotionAccountId(notificationData, out int accountId);
			return valid;
		}

		private static CameraMessageDetails ExtractCameraDetails(string content)
		{
			// Null or empty content returns null without parsing, which every getter treats as
			// failure.
			if (string.IsNullOrEmpty(content))
			{
				return null;
			}
			return JsonConvert.DeserializeObject<CameraMessageDetails>(content, new JsonSerializerSettings
			{
				MaxDepth = 32,
				Error = (sender, args) =>
				{
					// Json.NET calls the handler for the failing object and again for each
					// enclosing one, so this comparison logs the error only once, at the object
					// where it occurred.
					if (args.CurrentObject == args.ErrorContext.OriginalObject)
					{
						Logger.TraceWarning(
							"Error from JsonConvert.DeserializeObject in NotificationsHelper.ExtractCameraDetails when deserializing CameraMessageDetails. " +
							args.ErrorContext.Error.Message);
					}

					// Leaving Handled false makes DeserializeObject rethrow, so malformed JSON
					// reaches every caller as an exception rather than a null result.
					args.ErrorContext.Handled = false;
				}
			});
		}
	}
}
