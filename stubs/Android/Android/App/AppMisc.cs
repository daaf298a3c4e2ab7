// Stand-in for android.app dialogs and system services (Mono.Android binding): AlertDialog/ProgressDialog keep
// their title, message, buttons and handlers (shown dialogs are listed by Dialog.Showing; the host taps a button
// through ClickButton); ActivityManager reports the process's memory; TelephonyManager/AccountManager of a
// device without SIM or accounts; StatFs of the data folder's drive; android.net.Uri.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Android.App
{
	public class AlertDialog : Dialog
	{
		public const int ButtonPositive = -1;
		public const int ButtonNegative = -2;
		public const int ButtonNeutral = -3;

		readonly Dictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> m_buttons = new Dictionary<int, (string, EventHandler<DialogClickEventArgs>)>();

		protected AlertDialog(Context context) : base(context) { }
		/// <summary>
		/// The theme id is dropped in this stub, while Android applies it to the dialog.
		/// </summary>
		protected AlertDialog(Context context, int themeResId) : base(context) { }

		public string Message { get; private set; }
		public int IconId { get; private set; }
		public View View { get; private set; }
		public IReadOnlyDictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons => m_buttons;

		public void SetMessage(string message) => Message = message;
		public void SetIcon(int iconId) => IconId = iconId;
		public void SetView(View view) => View = view;

		public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler) => m_buttons[whichButton] = (text, handler);
		public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(ButtonPositive, text, handler);

		/// <summary>A tap on one of the dialog's buttons: its handler runs, then the dialog closes.</summary>
		public void ClickButton(int which)
		{
			if (m_buttons.TryGetValue(which, out var button))
				button.Handler?.Invoke(this, new DialogClickEventArgs(which));
			Dismiss();
		}

		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog m_dialog;

			public Builder(Context context) { m_dialog = new AlertDialog(context); }

			public Context Context => m_dialog.Context;
			public Builder SetTitle(string title) { m_dialog.SetTitle(title); return this; }
			public Builder SetTitle(int titleId) { m_dialog.SetTitle(titleId); return this; }
			public Builder SetMessage(string message) { m_dialog.Message = message; return this; }
			public Builder SetMessage(int messageId) { m_dialog.Message = Android.Content.Res.AppResources.GetString(messageId); return this; }
			public Builder SetIcon(int iconId) { m_dialog.IconId = iconId; return this; }
			public Builder SetView(View view) { m_dialog.View = view; return this; }
			public Builder SetCancelable(bool cancelable) { m_dialog.SetCancelable(cancelable); return this; }
			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { m_dialog.SetButton(ButtonPositive, text, handler); return this; }
			public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(Android.Content.Res.AppResources.GetString(textId), handler);
			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { m_dialog.SetButton(ButtonNegative, text, handler); return this; }
			public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(Android.Content.Res.AppResources.GetString(textId), handler);
			public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { m_dialog.SetButton(ButtonNeutral, text, handler); return this; }
			public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNeutralButton(Android.Content.Res.AppResources.GetString(textId), handler);
			public AlertDialog Create() => m_dialog;
			public AlertDialog Show() { m_dialog.Show(); return m_dialog; }
		}
	}

	public class ProgressDialog : AlertDialog
	{
		public ProgressDialog(Context context) : base(context) { }
		public bool Indeterminate { get; set; } = true;
		/// <summary>
		/// The style is ignored in this stub, while Android switches between a spinner and a
		/// progress bar.
		/// </summary>
		public void SetProgressStyle(ProgressDialogStyle style) { }

		/// <summary>
		/// The indeterminate argument is ignored here, while Android applies it to the dialog;
		/// Indeterminate stays at its default of true.
		/// </summary>
		public static ProgressDialog Show(Context context, string title, string message, bool indeterminate)
		{
			var dialog = new ProgressDialog(context);
			dialog.SetTitle(title);
			dialog.SetMessage(message);
			dialog.Show();
			return dialog;
		}
	}

	public enum ProgressDialogStyle { Spinner = 0, Horizontal = 1 }

	public class ActivityManager : Java.Lang.Object
	{
		/// <summary>The process's managed memory against what the runtime may use.</summary>
		public void GetMemoryInfo(MemoryInfo outInfo)
		{
			var info = GC.GetGCMemoryInfo();
			outInfo.TotalMem = info.TotalAvailableMemoryBytes;
			outInfo.AvailMem = Math.Max(0, info.TotalAvailableMemoryBytes - GC.GetTotalMemory(false));
			outInfo.Threshold = info.TotalAvailableMemoryBytes / 10;
			outInfo.LowMemory = outInfo.AvailMem < outInfo.Threshold;
		}

		public int MemoryClass => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
		public int LargeMemoryClass => MemoryClass;

		public class MemoryInfo : Java.Lang.Object
		{
			public long AvailMem { get; set; }
			public long TotalMem { get; set; }
			public long Threshold { get; set; }
			public bool LowMemory { get; set; }
		}
	}
}

namespace Android.Telephony
{
	/// <summary>A device without a SIM card.</summary>
	public class TelephonyManager : Java.Lang.Object
	{
		public string DeviceId => null;
		public string Line1Number => null;
		public string NetworkOperatorName => string.Empty;
		public string SimSerialNumber => null;
		public PhoneType PhoneType => PhoneType.None;
	}

	public enum PhoneType { None = 0, Gsm = 1, Cdma = 2, Sip = 3 }
}

namespace Android.Accounts
{
	public class Account : Java.Lang.Object
	{
		public Account(string name, string type) { Name = name; Type = type; }
		public string Name { get; }
		public string Type { get; }
	}

	/// <summary>No account is set up on the emulated device.</summary>
	public class AccountManager : Java.Lang.Object
	{
		public static AccountManager Get(Context context) => (AccountManager)context.GetSystemService(Context.AccountService);
		public Account[] GetAccounts() => Array.Empty<Account>();
		public Account[] GetAccountsByType(string type) => Array.Empty<Account>();
	}
}

namespace Android.OS
{
	/// <summary>Free/total space of the drive holding the path.</summary>
	public class StatFs : Java.Lang.Object
	{
		readonly System.IO.DriveInfo m_drive;
		public StatFs(string path) { m_drive = new System.IO.DriveInfo(System.IO.Path.GetPathRoot(System.IO.Path.GetFullPath(path))); }
		/// <summary>
		/// This is a fixed 4096-byte block, while Android reports the file system's own block size.
		/// </summary>
		public long BlockSizeLong => 4096;
		public long AvailableBlocksLong => m_drive.AvailableFreeSpace / BlockSizeLong;
		public long BlockCountLong => m_drive.TotalSize / BlockSizeLong;
		public long AvailableBytes => m_drive.AvailableFreeSpace;
		public long TotalBytes => m_drive.TotalSize;
		public int BlockSize => 4096;
		public int AvailableBlocks => (int)Math.Min(int.MaxValue, AvailableBlocksLong);
	}
}
