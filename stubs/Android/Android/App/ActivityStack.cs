// Stand-in for the Android activity manager (one task of one app): StartActivity creates the activity type the
// intent names and runs its lifecycle on the UI thread, after the current message (as on Android); the previous one
// is paused, then stopped once the new one is in front (a [NoHistory] one is finished). Finish and back resume the
// one below and hand it the result. ClearTask empties the task first; ClearTop finishes what lies above an existing
// instance of the type (SingleTop keeps that instance and gives it the new intent). The host reads the stack.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.OS;
using LifeState = Android.App.Activity.LifeState;

namespace Android.App
{
	internal static class ActivityStack
	{
		static readonly List<Activity> s_stack = new List<Activity>();
		static readonly List<Application.IActivityLifecycleCallbacks> s_callbacks = new List<Application.IActivityLifecycleCallbacks>();

		public static IReadOnlyList<Activity> Activities { get { lock (s_stack) return s_stack.ToList(); } }

		/// <summary>The activity in front: the newest one not finishing.</summary>
		public static Activity Top { get { lock (s_stack) return s_stack.LastOrDefault(a => !a.IsFinishing) ?? s_stack.LastOrDefault(); } }

		/// <summary>Intents handled by other apps (e-mail, chooser): kept for the host.</summary>
		public static readonly List<Intent> ExternalIntents = new List<Intent>();

		/// <summary>The task was moved to the background (MoveTaskToBack) and no activity was started since.</summary>
		public static bool InBackground;

		public static void Register(Application.IActivityLifecycleCallbacks callback) { lock (s_callbacks) s_callbacks.Add(callback); }

		internal static void Raise(Action<Application.IActivityLifecycleCallbacks> call)
		{
			Application.IActivityLifecycleCallbacks[] callbacks;
			lock (s_callbacks)
				callbacks = s_callbacks.ToArray();
			foreach (var callback in callbacks)
				call(callback);
		}

		static void Later(Action action) => new Handler(Looper.MainLooper).Post(action);

		internal static Type ResolveType(Intent intent)
		{
			if (intent.ComponentType != null)
				return intent.ComponentType;
			var name = intent.Component?.ClassName;
			if (name == null)
				return null;
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				var type = assembly.GetType(name, false);
				if (type != null)
					return type;
			}
			return null;
		}

		/// <summary>Starts the activity the intent names (implicit intents such as ACTION_SEND are logged and kept).</summary>
		public static void Start(Activity caller, Intent intent, int requestCode, Bundle savedState = null)
		{
			var type = ResolveType(intent);
			if (type == null)
			{
				lock (ExternalIntents)
					ExternalIntents.Add(intent);
				Android.Util.Log.Info("ActivityManager", "START (no activity in the app) act=" + intent.Action);
				return;
			}
			Later(() => Launch(caller, intent, type, requestCode, savedState));
		}

		static void Launch(Activity caller, Intent intent, Type type, int requestCode, Bundle savedState)
		{
			InBackground = false;
			var flags = intent.Flags;
			if ((flags & ActivityFlags.ClearTask) != 0)
			{
				foreach (var old in Activities.Reverse())
					Destroy(old);
			}
			else if ((flags & ActivityFlags.ClearTop) != 0)
			{
				var existing = Activities.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
				if (existing != null)
				{
					foreach (var above in Activities.SkipWhile(a => a != existing).Skip(1).Reverse())
						Destroy(above);
					if ((flags & ActivityFlags.SingleTop) != 0)
					{
						existing.PerformNewIntent(intent);
						Resume(existing);
						return;
					}
					Destroy(existing);
				}
			}
			else if ((flags & ActivityFlags.SingleTop) != 0 && Top is Activity top && top.GetType() == type && !top.IsFinishing)
			{
				top.PerformNewIntent(intent);
				Resume(top);
				return;
			}

			// The activity in front is paused first, even one that is finishing.
			var previous = Activities.LastOrDefault(a => !a.IsFinishing && a.State != LifeState.Destroyed);
			foreach (var front in Activities.Where(a => a.State == LifeState.Resumed))
				Pause(front);

			var activity = (Activity)Activator.CreateInstance(type, true);
			activity.Intent = intent;
			// Its title is its label until it sets one.
			activity.Title = Android.Content.Res.AppResources.ResolveText(type.GetCustomAttribute<ActivityAttribute>()?.Label);
			activity.RequestCode = requestCode;
			activity.Caller = requestCode >= 0 ? caller : null;
			lock (s_stack)
				s_stack.Add(activity);
			activity.PerformCreate(savedState);
			if (!activity.IsFinishing)
			{
				activity.PerformStart();
				activity.PerformPostCreate(savedState);
			}
			if (activity.IsFinishing)
			{
				Destroy(activity);
				if (previous != null && !previous.IsFinishing)
					Resume(previous);
				return;
			}
			Resume(activity);
			if (previous != null && !previous.IsFinishing && previous.State != LifeState.Destroyed)
			{
				previous.PerformSaveInstanceState(new Bundle());
				Stop(previous);
				if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
					Destroy(previous);
			}
		}

		static void Pause(Activity activity)
		{
			if (activity.State == LifeState.Resumed)
				activity.PerformPause();
		}

		static void Stop(Activity activity)
		{
			Pause(activity);
			if (activity.State == LifeState.Started || activity.State == LifeState.Paused)
				activity.PerformStop();
		}

		static void Resume(Activity activity)
		{
			if (activity.State == LifeState.Stopped)
				activity.PerformRestart();
			if (activity.State == LifeState.Started || activity.State == LifeState.Paused)
				activity.PerformResume();
		}

		static void Destroy(Activity activity)
		{
			lock (s_stack)
			{
				if (!s_stack.Remove(activity))
					return;
			}
			activity.IsFinishing = true;
			Stop(activity);
			if (activity.State != LifeState.Destroyed)
				activity.PerformDestroy();
		}

		/// <summary>Finish: after the current message, the activity leaves (its result goes to the caller) and the one
		/// below comes to the front.</summary>
		public static void Finish(Activity activity) => Later(() => Remove(activity));

		static void Remove(Activity activity)
		{
			Activity below;
			lock (s_stack)
			{
				if (!s_stack.Contains(activity))
					return;
				below = s_stack.LastOrDefault(a => a != activity && !a.IsFinishing);
			}
			var wasInFront = activity.State == LifeState.Resumed;
			Pause(activity);
			if (activity.Caller != null && activity.RequestCode >= 0 && !activity.Caller.IsDestroyed)
				activity.Caller.PerformActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
			if (wasInFront && below != null && !InBackground)
				Resume(below);
			Destroy(activity);
		}

		public static void FinishAll() => Later(() => { foreach (var a in Activities.Reverse()) Destroy(a); });

		/// <summary>The app's process ends: activities and lifecycle callbacks are dropped without any callback.</summary>
		public static void Clear()
		{
			lock (s_stack)
				s_stack.Clear();
			lock (s_callbacks)
				s_callbacks.Clear();
			InBackground = false;
		}

		/// <summary>The app goes to the background: the activity in front is paused and stopped.</summary>
		public static void MoveToBack()
		{
			InBackground = true;
			foreach (var activity in Activities)
				Stop(activity);
		}
	}
}
