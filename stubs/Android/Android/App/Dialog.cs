// Stand-in for android.app.Dialog (Mono.Android binding): a dialog is "on screen" between Show and Dismiss.
using System.Collections.Generic;
using Android.Content;

namespace Android.App
{
	public class Dialog : Java.Lang.Object
	{
		/// <summary>Dialogs on screen, oldest first.</summary>
		internal static readonly List<Dialog> Showing = new List<Dialog>();

		public Dialog(Context context) { Context = context; }

		public Context Context { get; }
		public bool IsShowing { get; private set; }

		public virtual void Show()
		{
			IsShowing = true;
			lock (Showing)
				Showing.Add(this);
		}

		public virtual void Dismiss()
		{
			IsShowing = false;
			lock (Showing)
				Showing.Remove(this);
		}
	}
}
