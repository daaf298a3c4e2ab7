// Stand-in for android.app.Dialog (Mono.Android binding): a dialog is "on screen" between Show and Dismiss; its
// OnCreate runs at the first Show (where it usually sets its content view from a layout).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
	public class Dialog : Java.Lang.Object
	{
		/// <summary>Dialogs on screen, oldest first.</summary>
		internal static readonly List<Dialog> Showing = new List<Dialog>();

		bool m_created;

		public Dialog(Context context) { Context = context; }
		public Dialog(Context context, int themeResId) : this(context) { }

		public Context Context { get; }
		public bool IsShowing { get; private set; }
		public string DialogTitle { get; private set; }
		public bool IsCancelable { get; private set; } = true;
		public Android.Views.Window Window { get; } = new Android.Views.Window();
		public LayoutInflater LayoutInflater => LayoutInflater.From(Context);

		/// <summary>The dialog's content (null until SetContentView).</summary>
		internal View ContentView { get; private set; }

		public event EventHandler DismissEvent;
		public event EventHandler CancelEvent;

		protected virtual void OnCreate(Bundle savedInstanceState) { }

		public void SetTitle(string title) => DialogTitle = title;
		public void SetTitle(int titleId) => DialogTitle = Android.Content.Res.AppResources.GetString(titleId);
		public void SetCancelable(bool flag) => IsCancelable = flag;
		public void SetCanceledOnTouchOutside(bool cancel) { }

		public void SetContentView(int layoutResID) => SetContentView(LayoutInflater.Inflate(layoutResID, null));
		public void SetContentView(View view) => ContentView = view;

		public View FindViewById(int id) => ContentView?.FindViewById(id);
		public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

		/// <summary>Cancel: the dialog closes without a button's handler.</summary>
		public virtual void Cancel()
		{
			CancelEvent?.Invoke(this, EventArgs.Empty);
			Dismiss();
		}

		public virtual void Show()
		{
			if (!m_created)
			{
				m_created = true;
				OnCreate(null);
			}
			if (IsShowing)
				return;
			IsShowing = true;
			lock (Showing)
				Showing.Add(this);
		}

		public virtual void Dismiss()
		{
			if (!IsShowing)
				return;
			IsShowing = false;
			lock (Showing)
				Showing.Remove(this);
			DismissEvent?.Invoke(this, EventArgs.Empty);
		}
	}
}
