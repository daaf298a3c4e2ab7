// Stand-in for a few more Android members (Mono.Android binding): GridLayout (cells placed in order), drag
// listeners, TouchDelegate, [GeneratedEnum], and Apache's StrictHostnameVerifier (the peer certificate must match
// the host name, wildcards covering exactly one label, as the platform's verifier does).
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Runtime
{
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute { }
}

namespace Android.Views
{
	public class TouchDelegate : Java.Lang.Object
	{
		public TouchDelegate(Android.Graphics.Rect bounds, View delegateView) { Bounds = bounds; DelegateView = delegateView; }
		public Android.Graphics.Rect Bounds { get; }
		public View DelegateView { get; }
		/// <summary>
		/// Each event is tested alone and passed on unmoved; Android follows a gesture begun inside
		/// Bounds and recentres it on the delegate.
		/// </summary>
		public bool OnTouchEvent(MotionEvent e) => Bounds.Contains((int)e.GetX(), (int)e.GetY()) && DelegateView.DispatchTouchEvent(e);
	}
}

namespace Android.Widget
{
	public class GridLayout : ViewGroup
	{
		public GridLayout(Context context) : base(context) { }
		public GridLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public GridLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs) { }
		protected GridLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public int ColumnCount { get; set; }
		public int RowCount { get; set; }
		public bool UseDefaultMargins { get; set; }

		public new class LayoutParams : ViewGroup.MarginLayoutParams
		{
			public LayoutParams() : base(WrapContent, WrapContent) { }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
			public GravityFlags Gravity { get; private set; }
			public void SetGravity(GravityFlags gravity) => Gravity = gravity;
		}
	}
}

namespace Org.Apache.Http.Conn.Ssl
{
	public class StrictHostnameVerifier : Java.Lang.Object, Javax.Net.Ssl.IHostnameVerifier
	{
		public bool Verify(string hostname, Javax.Net.Ssl.ISSLSession session)
		{
			var certificates = session?.GetPeerCertificates();
			if (certificates == null || certificates.Length == 0 || !(certificates[0] is Java.Security.Cert.X509Certificate leaf))
				return false;
			return leaf.Native.MatchesHostname(hostname, allowWildcards: true, allowCommonName: true);
		}
	}
}
