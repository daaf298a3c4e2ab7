// Stand-in for Firebase Cloud Messaging / Instance ID and Google Play services' availability check (Xamarin.Firebase
// and Xamarin.GooglePlayServices bindings). Play services are available. The device's token is $ANDROID_FIREBASE_TOKEN,
// else one made once; it is kept in the data folder, and when it is new there the app's FirebaseInstanceIdService
// hears OnTokenRefresh at app start. Push delivery: with $ANDROID_PUSH_PORT set, the device listens on 127.0.0.1:PORT for the push
// service's send requests (GCM form POST .../gcm/send, or FCM JSON POST .../fcm/send); a message for this device's
// token is handed to the app's FirebaseMessagingService (OnMessageReceived), others are answered NotRegistered.
// Apple (POST /3/device/TOKEN) and BlackBerry (POST /pap) pushes are accepted and logged: no such device here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Runtime;

namespace Firebase.Iid
{
	public class FirebaseInstanceId : Java.Lang.Object
	{
		static readonly object s_lock = new object();

		FirebaseInstanceId() { }

		public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

		/// <summary>The device's registration token (the same for every sender and scope).</summary>
		public string Token => CurrentToken(out _);

		public string GetToken(string authorizedEntity, string scope) => Token;

		/// <summary>The token; created is true when the device did not have this token yet (first run, or a new setting).</summary>
		internal static string CurrentToken(out bool created)
		{
			lock (s_lock)
			{
				var file = Path.Combine(DataFolder.Sub("firebase"), "token");
				var stored = File.Exists(file) ? File.ReadAllText(file).Trim() : null;
				var token = Environment.GetEnvironmentVariable("ANDROID_FIREBASE_TOKEN");
				if (string.IsNullOrEmpty(token))
					token = stored ?? Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=').Replace('+', '-').Replace('/', '_') + ":APA91b" + Guid.NewGuid().ToString("N");
				created = token != stored;
				if (created)
					File.WriteAllText(file, token);
				return token;
			}
		}

		/// <summary>At app start (the host calls it): a token made now is announced to the app's services; the
		/// push listener starts when configured.</summary>
		internal static void Start()
		{
			CurrentToken(out var created);
			if (created)
				foreach (var type in AppComponents.Filtering(typeof(FirebaseInstanceIdService), "com.google.firebase.INSTANCE_ID_EVENT"))
					Service.Run<FirebaseInstanceIdService>(type, s => s.OnTokenRefresh());
			Firebase.Messaging.PushListener.Start();
		}
	}

	public class FirebaseInstanceIdService : Service
	{
		public virtual void OnTokenRefresh() { }
	}
}

namespace Firebase.Messaging
{
	public class RemoteMessage : Java.Lang.Object
	{
		internal RemoteMessage(IDictionary<string, string> data, string collapseKey)
		{
			Data = data;
			CollapseKey = collapseKey;
		}

		public IDictionary<string, string> Data { get; }
		public string CollapseKey { get; }
	}

	public class FirebaseMessagingService : Service
	{
		public virtual void OnMessageReceived(RemoteMessage message) { }
	}

	/// <summary>The push service's side of delivery, on 127.0.0.1:$ANDROID_PUSH_PORT.</summary>
	internal static class PushListener
	{
		static HttpListener s_listener;

		public static void Start()
		{
			var port = Environment.GetEnvironmentVariable("ANDROID_PUSH_PORT");
			if (string.IsNullOrEmpty(port) || s_listener != null)
				return;
			s_listener = new HttpListener();
			s_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			s_listener.Start();
			Task.Run(async () =>
			{
				while (s_listener.IsListening)
				{
					var context = await s_listener.GetContextAsync();
					try
					{
						Answer(context);
					}
					catch (Exception e)
					{
						context.Response.StatusCode = 400;
						Android.Util.Log.Warn("FirebaseMessaging", "bad send request: " + e.Message);
					}
					context.Response.Close();
				}
			});
		}

		static void Answer(HttpListenerContext context)
		{
			var request = context.Request;
			string body;
			using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
				body = reader.ReadToEnd();
			var path = request.Url.AbsolutePath;
			if (path.StartsWith("/3/device/", StringComparison.Ordinal) || path.StartsWith("/pap", StringComparison.Ordinal))
			{
				// Apple (APNs) and BlackBerry (PAP) pushes are accepted; there is no such device here.
				Android.Util.Log.Info("Push", "push for a device that is not here (" + path + "): " + body);
				if (path.StartsWith("/pap", StringComparison.Ordinal))
				{
					var pushId = System.Text.RegularExpressions.Regex.Match(body, "push-id=\"([^\"]*)\"").Groups[1].Value;
					var reply = Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><pap><push-response push-id=\"" + pushId + "\" reply-time=\"" + DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") + "\"><response-result code=\"1001\" desc=\"Accepted for processing\"/></push-response></pap>");
					context.Response.ContentType = "application/xml";
					context.Response.OutputStream.Write(reply, 0, reply.Length);
				}
				return;
			}
			var json = request.ContentType?.StartsWith("application/json", StringComparison.OrdinalIgnoreCase) == true;
			var tokens = new List<string>();
			var data = new Dictionary<string, string>();
			string collapseKey = null;
			if (json)
			{
				using var document = JsonDocument.Parse(body);
				var root = document.RootElement;
				if (root.TryGetProperty("to", out var to))
					tokens.Add(to.GetString());
				if (root.TryGetProperty("registration_ids", out var ids))
					tokens.AddRange(ids.EnumerateArray().Select(i => i.GetString()));
				if (root.TryGetProperty("data", out var values))
					foreach (var value in values.EnumerateObject())
						data[value.Name] = value.Value.ValueKind == JsonValueKind.String ? value.Value.GetString() : value.Value.GetRawText();
				if (root.TryGetProperty("collapse_key", out var key))
					collapseKey = key.GetString();
			}
			else
			{
				// GCM's form: registration_id=...&data.NAME=VALUE&collapse_key=...
				foreach (var pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
				{
					var equals = pair.IndexOf('=');
					var name = WebUtility.UrlDecode(equals < 0 ? pair : pair.Substring(0, equals));
					var value = equals < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(equals + 1));
					if (name == "registration_id")
						tokens.Add(value);
					else if (name == "collapse_key")
						collapseKey = value;
					else if (name.StartsWith("data.", StringComparison.Ordinal))
						data[name.Substring(5)] = value;
				}
			}
			var token = Firebase.Iid.FirebaseInstanceId.Instance.Token;
			var results = tokens.Select(t => t == token).ToList();
			if (results.Contains(true))
				foreach (var type in AppComponents.Filtering(typeof(FirebaseMessagingService), "com.google.firebase.MESSAGING_EVENT"))
					Service.Run<FirebaseMessagingService>(type, s => s.OnMessageReceived(new RemoteMessage(data, collapseKey)));
			var messageId = "0:" + DateTime.UtcNow.Ticks + "%" + Guid.NewGuid().ToString("N").Substring(0, 16);
			string answer;
			if (json)
			{
				context.Response.ContentType = "application/json";
				answer = JsonSerializer.Serialize(new
				{
					multicast_id = DateTime.UtcNow.Ticks,
					success = results.Count(r => r),
					failure = results.Count(r => !r),
					canonical_ids = 0,
					results = results.Select(r => r ? (object)new { message_id = messageId } : new { error = "NotRegistered" }).ToArray(),
				});
			}
			else
			{
				context.Response.ContentType = "text/plain";
				answer = results.Count == 1 && results[0] ? "id=" + messageId : "Error=NotRegistered";
			}
			var bytes = Encoding.UTF8.GetBytes(answer);
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
		}
	}
}

namespace Android.Gms.Common
{
	public class ConnectionResult : Java.Lang.Object
	{
		public const int Success = 0;
		public const int ServiceMissing = 1;
	}

	/// <summary>The emulated device has Google Play services.</summary>
	public class GoogleApiAvailability : Java.Lang.Object
	{
		GoogleApiAvailability() { }

		public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

		public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
	}
}
