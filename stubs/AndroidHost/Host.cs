// Stand-in for the Android device as the user sees it: loads a phone app's assembly (its dependencies from its
// folder and its .deps.json), creates the app's [Application] class and calls OnCreate, starts the
// [Activity(MainLauncher = true)] activity, prints the current screen as text and performs the user's actions
// (tap, type, back...) on the UI thread. One app per process at a time (the Android stand-in's state is static).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using System.Text.Json;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Environment = System.Environment;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace AndroidHost
{
	public sealed class Host
	{
		public const string Commands = "tap ID, longtap ID, type ID TEXT, check ID, item [ID] N, scroll [ID], touch ID X Y, swipe ID X1 Y1 X2 Y2 [SECONDS], pinch ID SCALE, menu ID, back, kill, wait SECONDS, screen, quit";

		int m_toastsSeen;
		int m_intentsSeen;
		string m_crash;
		bool m_dataFolderSet;

		Host(Assembly app) { AppAssembly = app; }

		public Assembly AppAssembly { get; }
		public Application Application { get; private set; }

		/// <summary>The activity in the foreground (null when the app has none left).</summary>
		public Activity CurrentActivity => Looper.MainLooper.Invoke(() => ActivityStack.Top);

		/// <summary>Loads the app, runs Application.OnCreate and starts the launcher activity.</summary>
		public static Host Start(string appAssemblyPath)
		{
			var host = new Host(Load(Path.GetFullPath(appAssemblyPath)));
			AppResources.AppAssembly = host.AppAssembly;
			// Late work of an app stopped before may have looked its resources up since.
			AppResources.Reset();
			if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("ANDROID_DATA_DIR")))
			{
				Environment.SetEnvironmentVariable("ANDROID_DATA_DIR", Path.Combine(Path.GetTempPath(), "android-data", AppManifest.PackageName));
				host.m_dataFolderSet = true;
			}
			ResourceIdManager.UpdateIdValues();
			// A crash closes the app (its activities and dialogs) instead of ending this process.
			AndroidEnvironment.Crashed = message =>
			{
				host.m_crash = message + (AndroidEnvironment.LastUnhandled == null ? "" : ": " + AndroidEnvironment.LastUnhandled.GetType().Name + ": " + AndroidEnvironment.LastUnhandled.Message);
				Console.Error.WriteLine("AndroidHost: the app crashed (" + host.m_crash + ")" + Environment.NewLine + AndroidEnvironment.LastUnhandled);
				ActivityStack.FinishAll();
				new Handler(Looper.MainLooper).Post(() => Showing().ForEach(dialog => dialog.Dismiss()));
			};
			Looper.MainLooper.Invoke(() =>
			{
				host.CreateApplication();
				var launcher = AppComponents.Types().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true) ?? throw new InvalidOperationException("no [Activity(MainLauncher = true)] in " + host.AppAssembly.GetName().Name + " or its references");
				ActivityStack.Start(null, new Intent(host.Application, launcher) { Action = "android.intent.action.MAIN" }.AddFlags(ActivityFlags.NewTask), -1);
				return 0;
			});
			host.Settle(5);
			return host;
		}

		/// <summary>A new app process: the [Application] class is created and its OnCreate runs (on the UI thread).</summary>
		void CreateApplication()
		{
			var appType = AppAssembly.GetTypes().FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<ApplicationAttribute>() != null);
			var withHandle = appType?.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(IntPtr), typeof(JniHandleOwnership) }, null);
			Application = appType == null ? new Application()
				: (Application)(withHandle != null ? withHandle.Invoke(new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer }) : Activator.CreateInstance(appType, true));
			Application.OnCreate();
			Firebase.Iid.FirebaseInstanceId.Start();
		}

		/// <summary>Android ends the app's process to free memory while it is in the background, and the user comes back
		/// to it: a new Application runs OnCreate, then the activity that was in front is created again with the state
		/// it saved (the "kill" command).</summary>
		public void Kill()
		{
			Ui(() =>
			{
				var top = ActivityStack.Top ?? throw new InvalidOperationException("no activity to come back to");
				var state = new Bundle();
				top.PerformSaveInstanceState(state);
				ActivityStack.Clear();
				lock (Dialog.Showing)
					Dialog.Showing.Clear();
				CreateApplication();
				ActivityStack.Start(null, top.Intent, -1, state);
			});
		}

		/// <summary>Closes the app's activities and dialogs so that another app can be started in this process.</summary>
		public void Stop()
		{
			Looper.MainLooper.Invoke(() =>
			{
				foreach (var activity in ActivityStack.Activities.Reverse())
					activity.Finish();
				foreach (var dialog in Showing())
					dialog.Dismiss();
				NotificationManager.Posted.Clear();
				return 0;
			});
			Settle();
			ActivityStack.Clear();
			if (m_dataFolderSet)
				Environment.SetEnvironmentVariable("ANDROID_DATA_DIR", null);
			AppResources.AppAssembly = null;
			AppResources.Reset();
			AppManifest.Reset();
			ResourceIdManager.Reset();
		}

		/// <summary>Runs one command (see Commands) and gives the screen after it, or the error and the screen.</summary>
		public string Execute(string command)
		{
			var parts = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			// tap, longtap, check and menu take the rest of the line (a text or title may have spaces).
			string Name() => parts.Length > 1 ? command.Trim().Substring(parts[0].Length).Trim() : Arg(parts, 1);
			try
			{
				switch (parts.Length == 0 ? "screen" : parts[0])
				{
					case "screen": break;
					case "quit": Stop(); return "(app stopped)";
					case "kill": Kill(); break;
					case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(Arg(parts, 1), CultureInfo.InvariantCulture))); break;
					case "back": Ui(Back); break;
					case "tap": Ui(() => Tap(Name())); break;
					case "longtap": Ui(() => Click(Find(Name()), true)); break;
					case "type": Ui(() => Type(Find(Arg(parts, 1)), parts.Length > 2 ? parts[2] : string.Empty)); break;
					case "check": Ui(() => Check(Name())); break;
					case "item": Ui(() => Item(List(parts.Length > 2 ? parts[1] : null), int.Parse(parts.Length > 2 ? parts[2] : Arg(parts, 1), CultureInfo.InvariantCulture))); break;
					case "scroll": Ui(() => (List(parts.Length > 1 ? parts[1] : null) as AbsListView ?? throw new ArgumentException("not a scrolling list")).ScrollToEnd()); break;
					case "menu": Ui(() => Menu(Name())); break;
					case "touch": Fingers(Arg(parts, 1), 0, t => new[] { Number(command, 2), Number(command, 3) }); break;
					case "swipe": Fingers(Arg(parts, 1), 10, t => new[] { Between(Number(command, 2), Number(command, 4), t), Between(Number(command, 3), Number(command, 5), t) }, command.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length > 6 ? Number(command, 6) : 0); break;
					case "pinch": Fingers(Arg(parts, 1), 10, t => Pinch(Number(command, 2), t)); break;
					default: throw new ArgumentException("unknown command '" + parts[0] + "' (" + Commands + ")");
				}
				Settle();
				return Screen();
			}
			catch (Exception e)
			{
				var error = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
				Settle();
				try
				{
					return "error: " + error.Message + Environment.NewLine + Screen();
				}
				catch (TimeoutException busy)
				{
					return "error: " + error.Message + Environment.NewLine + busy.Message;
				}
			}
		}

		/// <summary>The current screen as text: activity, visible views (id, type, text, state), list rows, options
		/// menu, open dialogs, and the toasts and outside intents since the last screen.</summary>
		public string Screen() => Looper.MainLooper.Invoke(Render, ResponseMilliseconds);

		string Render()
		{
			var text = new StringBuilder();
			var top = ActivityStack.Top;
			text.Append("== ").Append(top == null ? "(no activity)" : top.GetType().FullName);
			if (ActivityStack.InBackground)
				text.Append(" (app in background)");
			if (!string.IsNullOrEmpty(top?.Title))
				text.Append(" \"").Append(top.Title).Append('"');
			text.AppendLine();
			if (m_crash != null)
				text.Append("!! the app crashed: ").AppendLine(m_crash);
			if (top?.ContentView != null)
				Dump(text, top.ContentView, 1);
			var items = top?.OptionsMenu?.Items.Where(i => i.IsVisible).ToList();
			if (items?.Count > 0)
			{
				text.Append("  menu: ").AppendLine(string.Join(", ", items.Select(i => (IdName(i.ItemId) ?? "-") + " \"" + i.TitleFormatted + "\"" + (i.IsEnabled ? "" : " disabled"))));
				foreach (var item in items.Where(i => i.ActionView != null))
					Dump(text, item.ActionView, 2);
			}
			foreach (var dialog in Showing())
			{
				text.Append("dialog ").Append(dialog.GetType().Name);
				switch (dialog)
				{
					case Android.App.AlertDialog alert:
						text.Append(Quote(alert.DialogTitle)).Append(Quote(alert.Message));
						foreach (var button in alert.Buttons)
							text.Append(" [").Append(ButtonName(button.Key)).Append(": ").Append(button.Value.Text).Append(']');
						text.AppendLine();
						if (alert.View != null)
							Dump(text, alert.View, 1);
						break;
					case AndroidX.AppCompat.App.AlertDialog alert:
						text.Append(Quote(alert.Title));
						if (alert.PositiveText != null)
							text.Append(" [positive: ").Append(alert.PositiveText).Append(']');
						if (alert.NegativeText != null)
							text.Append(" [negative: ").Append(alert.NegativeText).Append(']');
						text.AppendLine();
						if (alert.View != null)
							Dump(text, alert.View, 1);
						break;
					default:
						text.AppendLine(Quote(dialog.DialogTitle));
						if (dialog.ContentView != null)
							Dump(text, dialog.ContentView, 1);
						break;
				}
			}
			lock (NotificationManager.Posted)
			{
				foreach (var posted in NotificationManager.Posted)
					text.Append("notification:").Append(Quote(posted.Notification.Title)).AppendLine(Quote(posted.Notification.Text));
			}
			lock (Toast.Shown)
			{
				for (; m_toastsSeen < Toast.Shown.Count; m_toastsSeen++)
					text.Append("toast: ").AppendLine(Toast.Shown[m_toastsSeen]);
			}
			lock (ActivityStack.ExternalIntents)
			{
				for (; m_intentsSeen < ActivityStack.ExternalIntents.Count; m_intentsSeen++)
					text.Append("intent: ").AppendLine(ActivityStack.ExternalIntents[m_intentsSeen].Action);
			}
			return text.ToString().TrimEnd();
		}

		static string Arg(string[] parts, int index) => parts.Length > index ? parts[index] : throw new ArgumentException("missing argument (" + Commands + ")");

		static string Quote(string text) => string.IsNullOrEmpty(text) ? "" : " \"" + text + "\"";

		static string ButtonName(int which) => which == Android.App.AlertDialog.ButtonPositive ? "positive" : which == Android.App.AlertDialog.ButtonNegative ? "negative" : which == Android.App.AlertDialog.ButtonNeutral ? "neutral" : which.ToString(CultureInfo.InvariantCulture);

		static string IdName(int id)
		{
			if (id <= 0)
				return null;
			return AppResources.GetName("Id", id) ?? (id == Android.Resource.Id.Home ? "home" : null);
		}

		/// <summary>A UI thread that does not answer within this time is not responding (as Android's ANR).</summary>
		const int ResponseMilliseconds = 20000;

		static void Ui(Action action) => Looper.MainLooper.Invoke(() => { action(); return 0; }, ResponseMilliseconds);

		/// <summary>Waits until the UI thread has had nothing to do for a moment (at most the seconds given: a live
		/// video tile keeps it busy).</summary>
		void Settle(double seconds = 2)
		{
			var deadline = DateTime.UtcNow.AddSeconds(seconds);
			var quietSince = DateTime.UtcNow;
			while (DateTime.UtcNow < deadline)
			{
				if (!Looper.MainLooper.IsIdle)
					quietSince = DateTime.UtcNow;
				else if (DateTime.UtcNow - quietSince > TimeSpan.FromMilliseconds(200))
					return;
				Thread.Sleep(10);
			}
		}

		static List<Dialog> Showing()
		{
			lock (Dialog.Showing)
				return Dialog.Showing.ToList();
		}

		static View DialogView(Dialog dialog) => dialog.ContentView ?? (dialog is Android.App.AlertDialog a ? a.View : dialog is AndroidX.AppCompat.App.AlertDialog x ? x.View : null);

		/// <summary>The view trees a tap can reach: open dialogs (newest first), then the activity's content.</summary>
		static IEnumerable<View> Roots()
		{
			foreach (var dialog in Enumerable.Reverse(Showing()))
			{
				var view = DialogView(dialog);
				if (view != null)
					yield return view;
			}
			var top = ActivityStack.Top;
			if (top?.ContentView != null)
				yield return top.ContentView;
			foreach (var item in top?.OptionsMenu?.Items.Where(i => i.IsVisible && i.ActionView != null) ?? Enumerable.Empty<Android.Views.MenuItem>())
				yield return item.ActionView;
		}

		static IEnumerable<View> Shown(View view)
		{
			if (view.Visibility != ViewStates.Visible)
				yield break;
			yield return view;
			if (view is ViewGroup group)
				foreach (var child in Children(group))
					foreach (var descendant in Shown(child))
						yield return descendant;
		}

		/// <summary>The children on screen: a closed drawer (a DrawerLayout's second child) is off screen.</summary>
		static IEnumerable<View> Children(ViewGroup group) => group.Children.Where((child, index) =>
			!(group is Android.Support.V4.Widget.DrawerLayout drawer && index == 1 && !drawer.IsDrawerOpen(child))).ToList();

		/// <summary>A visible, enabled view by id name, else by its text (a disabled view takes no touch or typing).</summary>
		static View Find(string name)
		{
			var view = FindShown(name);
			if (!view.Enabled)
				throw new ArgumentException("'" + name + "' is disabled");
			return view;
		}

		static View FindShown(string name)
		{
			var views = Roots().SelectMany(Shown).ToList();
			var menuItem = ActivityStack.Top?.OptionsMenu?.Items.FirstOrDefault(i => i.IsVisible && i.ActionView != null && IdName(i.ItemId) == name);
			return menuItem?.ActionView
				?? views.FirstOrDefault(v => IdName(v.Id) == name)
				?? views.FirstOrDefault(v => v is TextView t && string.Equals(t.Text, name, StringComparison.OrdinalIgnoreCase))
				?? throw new ArgumentException("no visible view '" + name + "'");
		}

		/// <summary>Text into a text field; a value into a seek bar or number picker; "HH:MM" into a time picker.</summary>
		static void Type(View view, string value)
		{
			switch (view)
			{
				case TextView field: field.Text = value; break;
				case SearchView search: search.SetQuery(value, true); break;
				case SeekBar seekBar: seekBar.DragTo(int.Parse(value, CultureInfo.InvariantCulture)); break;
				case NumberPicker picker: picker.ScrollTo(int.Parse(value, CultureInfo.InvariantCulture)); break;
				case TimePicker picker:
					var time = TimeSpan.Parse(value, CultureInfo.InvariantCulture);
					picker.Hour = time.Hours;
					picker.Minute = time.Minutes;
					break;
				default: throw new ArgumentException(IdName(view.Id) + " is a " + view.GetType().Name + ", which takes no typing");
			}
		}

		/// <summary>A dialog button (positive/negative/neutral or its text), a view, or a posted notification (its title).</summary>
		static void Tap(string name)
		{
			Notification notification;
			lock (NotificationManager.Posted)
				notification = NotificationManager.Posted.Select(p => p.Notification).LastOrDefault(n => string.Equals(n.Title, name, StringComparison.OrdinalIgnoreCase));
			if (notification != null)
			{
				NotificationManager.Tap(notification);
				return;
			}
			foreach (var dialog in Enumerable.Reverse(Showing()))
			{
				if (dialog is Android.App.AlertDialog alert)
				{
					foreach (var button in alert.Buttons.ToList())
						if (ButtonName(button.Key) == name || string.Equals(button.Value.Text, name, StringComparison.OrdinalIgnoreCase))
						{
							alert.ClickButton(button.Key);
							return;
						}
				}
				else if (dialog is AndroidX.AppCompat.App.AlertDialog compatAlert)
				{
					if (name == "positive" || string.Equals(compatAlert.PositiveText, name, StringComparison.OrdinalIgnoreCase))
					{
						compatAlert.Click(AndroidX.AppCompat.App.AlertDialog.ButtonPositive);
						return;
					}
					if (name == "negative" || string.Equals(compatAlert.NegativeText, name, StringComparison.OrdinalIgnoreCase))
					{
						compatAlert.Click(AndroidX.AppCompat.App.AlertDialog.ButtonNegative);
						return;
					}
				}
			}
			Click(Find(name));
		}

		/// <summary>As a finger's tap (or long press): the innermost view that takes clicks (long clicks) gets it, the view
		/// or an ancestor; a list row that takes none picks (long-presses) the list's item.</summary>
		static void Click(View view, bool longPress = false)
		{
			for (var target = view; target != null; target = target.Parent)
			{
				if (longPress ? target.PerformLongClick() || target.LongClickable : target.PerformClick() || target.Clickable)
					return;
				if (target.Parent is AdapterView list)
				{
					var position = list.IndexOfChild(target);
					if (longPress)
						list.PerformItemLongClick(position);
					else
						list.PerformItemClick(target, position, list.GetItemIdAtPosition(position));
					return;
				}
			}
		}

		static void Check(string name)
		{
			if (Find(name) is CompoundButton button)
				button.PerformClick();
			else
				throw new ArgumentException(name + " is not a check box or switch");
		}

		/// <summary>A list or spinner by id name, else the first one on screen.</summary>
		static AdapterView List(string name) => (name == null ? Roots().SelectMany(Shown).OfType<AdapterView>().FirstOrDefault() : Find(name) as AdapterView)
			?? throw new ArgumentException((name ?? "the screen") + " is not a list or spinner");

		/// <summary>Taps row N of a list (as a finger on the row: its innermost view that takes clicks, else the list's item)
		/// or picks it in a spinner (selection).</summary>
		static void Item(AdapterView list, int position)
		{
			if (position < 0 || position >= list.Count)
				throw new ArgumentException("the list has " + list.Count + " items");
			if (list is AbsSpinner)
				list.SetSelection(position);
			else if (!(list.GetChildAt(position) is ViewGroup row && Children(row).Any(ClickInnermost)))
				Click(list.GetChildAt(position));
		}

		/// <summary>Clicks the view's innermost shown descendant that takes clicks, depth-first, else the view if it takes them.</summary>
		static bool ClickInnermost(View view) => view.Visibility == ViewStates.Visible
			&& (view is ViewGroup group && Children(group).Any(ClickInnermost) || view.PerformClick() || view.Clickable);

		/// <summary>An options-menu item by id name or title ("home" is the action bar's up button).</summary>
		static void Menu(string name)
		{
			var top = ActivityStack.Top ?? throw new InvalidOperationException("no activity");
			var item = top.OptionsMenu?.Items.FirstOrDefault(i => i.IsVisible && (IdName(i.ItemId) == name || string.Equals(i.TitleFormatted, name, StringComparison.OrdinalIgnoreCase)));
			if (item == null && name == "home")
				item = new Android.Views.MenuItem(Android.Resource.Id.Home, 0, null);
			if (item == null)
				throw new ArgumentException("no menu item '" + name + "'");
			if (!item.IsEnabled)
				throw new ArgumentException("menu item '" + name + "' is disabled");
			top.SelectMenuItem(item);
		}

		static float Number(string command, int index) => float.Parse(Arg(command.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries), index), CultureInfo.InvariantCulture);

		static float Between(float from, float to, float t) => from + (to - from) * t;

		/// <summary>Two fingers on the view's middle line, centred, the wider apart 0.8 of its width: SCALE above 1
		/// spreads them (zoom in), below 1 brings them together.</summary>
		static float[] Pinch(float scale, float t)
		{
			var start = scale >= 1 ? 0.8f / scale : 0.8f;
			var half = Between(start, start * scale, t) / 2;
			return new[] { 0.5f - half, 0.5f, 0.5f + half, 0.5f };
		}

		/// <summary>Fingers on a view as a touch screen reports them: at(t) gives their positions (x, y pairs, fractions
		/// of the view's width and height) from t = 0 to 1 in the steps given; the first finger goes down first and up
		/// last, a second one goes down after it and up before it. The events, about 30 ms apart, go from the window
		/// down to the view (its parents may intercept them). The first finger rests where it went down for the seconds
		/// held before the others go down and the fingers move (a press and hold).</summary>
		void Fingers(string name, int steps, Func<float, float[]> at, float held = 0)
		{
			View view = null;
			int left = 0, top = 0, width = 0, height = 0;
			Ui(() =>
			{
				view = Find(name);
				var location = new int[2];
				view.GetLocationInWindow(location);
				(left, top, width, height) = (location[0], location[1], view.Width, view.Height);
			});
			var down = Environment.TickCount64;
			void Send(MotionEventActions action, float[] points)
			{
				var count = action == MotionEventActions.Down || action == MotionEventActions.Up ? 1 : points.Length / 2;
				var x = Enumerable.Range(0, count).Select(i => left + points[2 * i] * width).ToArray();
				var y = Enumerable.Range(0, count).Select(i => top + points[2 * i + 1] * height).ToArray();
				var e = MotionEvent.Obtain(down, Environment.TickCount64, action, x, y);
				e.Target = view;
				Ui(() =>
				{
					var activity = ActivityStack.Top;
					if (activity != null && activity.ContentView == view.RootView)
						activity.DispatchTouchEvent(e);
					else
						view.RootView.DispatchTouchEvent(e);
				});
				Thread.Sleep(30);
			}
			var first = at(0);
			Send(MotionEventActions.Down, first);
			Thread.Sleep(TimeSpan.FromSeconds(held));
			if (first.Length > 2)
				Send(MotionEventActions.Pointer2Down, first);
			for (int i = 1; i <= steps; i++)
				Send(MotionEventActions.Move, at(i / (float)steps));
			var last = at(1);
			if (last.Length > 2)
				Send(MotionEventActions.Pointer2Up, last);
			Send(MotionEventActions.Up, last);
		}

		/// <summary>Back closes the newest cancelable dialog, else goes to the activity.</summary>
		static void Back()
		{
			var dialog = Showing().LastOrDefault();
			if (dialog != null)
			{
				if (dialog.IsCancelable)
					dialog.Cancel();
				return;
			}
			ActivityStack.Top?.OnBackPressed();
		}

		static void Dump(StringBuilder text, View view, int depth)
		{
			if (view.Visibility != ViewStates.Visible)
				return;
			var id = IdName(view.Id);
			var textView = view as TextView;
			var shown = id != null || view is AdapterView || !string.IsNullOrEmpty(textView?.Text) || view is CompoundButton || view is ProgressBar || view is NumberPicker || view is TimePicker || view is SearchView;
			if (shown)
			{
				text.Append(' ', depth * 2).Append(id ?? "-").Append(' ').Append(view.GetType().Name);
				if (textView != null)
					text.Append(string.IsNullOrEmpty(textView.Text) && !string.IsNullOrEmpty(textView.Hint) ? " hint:\"" + textView.Hint + "\"" : " \"" + textView.Text + "\"");
				if (view is CompoundButton button)
					text.Append(button.Checked ? " [x]" : " [ ]");
				if (view is ProgressBar progress)
					text.Append(" progress:").Append(progress.Progress).Append('/').Append(progress.Max);
				if (view is NumberPicker numbers)
					text.Append(" value:\"").Append(numbers.DisplayedText).Append('"');
				if (view is SearchView search)
					text.Append(" query:\"").Append(search.Query).Append('"');
				if (view is TimePicker timePicker)
					text.Append(' ').Append(timePicker.Hour.ToString("00")).Append(':').Append(timePicker.Minute.ToString("00"));
				if (!view.Enabled)
					text.Append(" disabled");
				if (view is AdapterView list)
				{
					text.Append(" items:").Append(list.Count);
					if (list is AbsSpinner)
						text.Append(" selected:").Append(list.SelectedItemPosition);
					text.AppendLine();
					for (int i = 0; i < list.ChildCount; i++)
						text.Append(' ', depth * 2 + 2).Append('[').Append(i).Append("] ").AppendLine(Summary(list.GetChildAt(i)));
					return;
				}
				text.AppendLine();
			}
			if (view is ViewGroup group)
				foreach (var child in Children(group))
					Dump(text, child, shown ? depth + 1 : depth);
		}

		/// <summary>A list row in one line: its visible texts and check marks.</summary>
		static string Summary(View row) => string.Join(" | ", Shown(row)
			.Select(v => v is CompoundButton b ? (b.Checked ? "[x]" : "[ ]") + (string.IsNullOrEmpty(b.Text) ? "" : " " + b.Text) : (v as TextView)?.Text)
			.Where(t => !string.IsNullOrEmpty(t)));

		/// <summary>Loads the app assembly; its references come from its folder, else from the NuGet packages its
		/// .deps.json names.</summary>
		static Assembly Load(string path)
		{
			var folder = Path.GetDirectoryName(path);
			var packages = PackageAssemblies(path);
			AssemblyLoadContext.Default.Resolving += (context, name) =>
			{
				var local = Path.Combine(folder, name.Name + ".dll");
				if (File.Exists(local))
					return context.LoadFromAssemblyPath(local);
				return packages.TryGetValue(name.Name, out var file) && File.Exists(file) ? context.LoadFromAssemblyPath(file) : null;
			};
			return AssemblyLoadContext.Default.LoadFromAssemblyPath(path);
		}

		static Dictionary<string, string> PackageAssemblies(string path)
		{
			var files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			var deps = Path.ChangeExtension(path, ".deps.json");
			if (!File.Exists(deps))
				return files;
			var root = Environment.GetEnvironmentVariable("NUGET_PACKAGES");
			if (string.IsNullOrEmpty(root))
				root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".nuget", "packages");
			using var json = JsonDocument.Parse(File.ReadAllText(deps));
			var libraries = json.RootElement.GetProperty("libraries");
			foreach (var target in json.RootElement.GetProperty("targets").EnumerateObject())
				foreach (var library in target.Value.EnumerateObject())
				{
					if (!libraries.TryGetProperty(library.Name, out var info) || info.GetProperty("type").GetString() != "package"
						|| !info.TryGetProperty("path", out var packagePath) || !library.Value.TryGetProperty("runtime", out var runtime))
						continue;
					foreach (var file in runtime.EnumerateObject())
						files[Path.GetFileNameWithoutExtension(file.Name)] = Path.Combine(root, packagePath.GetString(), file.Name);
				}
			return files;
		}
	}
}
