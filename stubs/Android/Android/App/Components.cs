// Stand-in for the app components of android.app / android.content (Mono.Android binding): services (created on
// the UI thread, their work on a worker thread), manifest attributes, dynamically registered broadcast receivers,
// pending intents and posted notifications (kept so the host can show and tap them). The app's components are
// found in the app assembly and the assemblies beside it that it references (AppComponents).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;

namespace Android.App
{
	/// <summary>The app's classes: the app assembly and the assemblies from its folder it references.</summary>
	internal static class AppComponents
	{
		public static IEnumerable<Assembly> Assemblies()
		{
			var app = Android.Content.Res.AppResources.AppAssembly;
			if (app == null)
				yield break;
			var folder = Path.GetDirectoryName(app.Location);
			var seen = new HashSet<string>();
			var queue = new Queue<Assembly>(new[] { app });
			while (queue.Count > 0)
			{
				var assembly = queue.Dequeue();
				if (!seen.Add(assembly.GetName().Name))
					continue;
				yield return assembly;
				foreach (var reference in assembly.GetReferencedAssemblies())
				{
					if (seen.Contains(reference.Name) || !File.Exists(Path.Combine(folder, reference.Name + ".dll")) || reference.Name == typeof(AppComponents).Assembly.GetName().Name)
						continue;
					queue.Enqueue(Assembly.Load(reference));
				}
			}
		}

		public static IEnumerable<Type> Types() => Assemblies().SelectMany(a =>
		{
			try { return a.GetTypes(); }
			catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
		});

		/// <summary>Non-abstract subclasses of the base whose [IntentFilter] lists the action.</summary>
		public static IEnumerable<Type> Filtering(Type baseType, string action) => Types().Where(t => baseType.IsAssignableFrom(t) && !t.IsAbstract
			&& t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)));
	}

	public abstract class Service : ContextWrapper
	{
		protected Service() { }

		public virtual void OnCreate() { }
		public virtual void OnDestroy() { }

		/// <summary>Creates the service on the UI thread, runs the work on a worker thread, then destroys it.</summary>
		internal static void Run<T>(Type type, Action<T> work) where T : Service
		{
			var service = Looper.MainLooper.Invoke(() =>
			{
				var created = (T)Activator.CreateInstance(type, true);
				created.OnCreate();
				return created;
			});
			Task.Run(() =>
			{
				try
				{
					work(service);
				}
				finally
				{
					Looper.MainLooper.Enqueue(service.OnDestroy);
				}
			});
		}
	}

	/// <summary>Handles each intent on a worker thread.</summary>
	public abstract class IntentService : Service
	{
		protected IntentService(string name) { }

		protected abstract void OnHandleIntent(Intent intent);
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute
	{
		public bool Exported { get; set; }
		public string Permission { get; set; }
		public string Name { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { Actions = actions; }
		public string[] Actions { get; }
		public int Priority { get; set; }
		public string[] Categories { get; set; }
	}

	[Flags]
	public enum PendingIntentFlags
	{
		OneShot = 0x40000000,
		NoCreate = 0x20000000,
		CancelCurrent = 0x10000000,
		UpdateCurrent = 0x8000000,
		Immutable = 0x4000000,
	}

	/// <summary>An intent to start an activity later (a tap on a notification).</summary>
	public sealed class PendingIntent : Java.Lang.Object
	{
		PendingIntent(Context context, Intent intent) { Context = context; Intent = intent; }

		internal Context Context { get; }
		internal Intent Intent { get; }

		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent);

		/// <summary>Starts the activity as from outside the app (a new task).</summary>
		public void Send() => ActivityStack.Start(null, Intent.AddFlags(ActivityFlags.NewTask), -1);
	}

	public enum NotificationVisibility
	{
		Secret = -1,
		Private = 0,
		Public = 1,
	}

	public sealed class Notification : Java.Lang.Object
	{
		Notification() { }

		public string Title { get; private set; }
		public string Text { get; private set; }
		public string ChannelId { get; private set; }
		public int SmallIcon { get; private set; }
		public bool AutoCancel { get; private set; }
		public PendingIntent ContentIntent { get; private set; }

		public abstract class Style : Java.Lang.Object
		{
		}

		public class BigTextStyle : Style
		{
			public string Text { get; private set; }
			public BigTextStyle BigText(string text) { Text = text; return this; }
		}

		public class Builder : Java.Lang.Object
		{
			readonly Notification m_notification = new Notification();

			public Builder(Context context) { }
			public Builder(Context context, string channelId) { m_notification.ChannelId = channelId; }

			public Builder SetSmallIcon(int icon) { m_notification.SmallIcon = icon; return this; }
			public Builder SetContentTitle(string title) { m_notification.Title = title; return this; }
			public Builder SetContentText(string text) { m_notification.Text = text; return this; }
			public Builder SetStyle(Style style) => this;
			public Builder SetAutoCancel(bool autoCancel) { m_notification.AutoCancel = autoCancel; return this; }
			public Builder SetContentIntent(PendingIntent intent) { m_notification.ContentIntent = intent; return this; }
			public Notification Build() => m_notification;
		}
	}
}

namespace Android.Content
{
	public class IntentFilter : Java.Lang.Object
	{
		public IntentFilter(string action) { Action = action; }
		public string Action { get; }
	}

	public enum ComponentEnabledState
	{
		Default = 0,
		Enabled = 1,
		Disabled = 2,
	}

	[Flags]
	public enum ComponentEnableOption
	{
		DontKillApp = 1,
	}
}

namespace Android.OS
{
	/// <summary>Passes a result back to the code that made it, on its handler's thread.</summary>
	public class ResultReceiver : Java.Lang.Object, IParcelable
	{
		readonly Handler m_handler;

		public ResultReceiver(Handler handler) { m_handler = handler; }

		protected virtual void OnReceiveResult(int resultCode, Bundle resultData) { }

		public void Send(Android.App.Result resultCode, Bundle resultData)
		{
			if (m_handler != null)
				m_handler.Post(() => OnReceiveResult((int)resultCode, resultData));
			else
				OnReceiveResult((int)resultCode, resultData);
		}
	}
}
