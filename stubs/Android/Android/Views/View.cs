// Stand-in for android.view.View / ViewGroup (Mono.Android binding): a tree of plain objects with id, visibility,
// enabled/selected state, layout parameters, size, click/long-click/touch/focus events, tags and drag-and-drop.
// A size is only set by Layout(); an invalidated view runs its OnDraw on a canvas that keeps nothing; Post runs on the UI thread.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8,
	}

	[Flags]
	public enum GravityFlags
	{
		NoGravity = 0,
		Left = 3,
		Right = 5,
		Top = 48,
		Bottom = 80,
		CenterVertical = 16,
		CenterHorizontal = 1,
		Center = 17,
		Start = 8388611,
		End = 8388613,
	}

	public enum MeasureSpecMode
	{
		Unspecified = 0,
		Exactly = 1073741824,
		AtMost = -2147483648,
	}

	public enum DragAction
	{
		Started = 1,
		Location = 2,
		Drop = 3,
		Ended = 4,
		Entered = 5,
		Exited = 6,
	}

	public enum FocusSearchDirection { Up = 33, Down = 130, Left = 17, Right = 66 }

	public enum StatusBarVisibility { Visible = 0, Hidden = 1 }

	public class View : Java.Lang.Object
	{
		public const ViewStates Visible = ViewStates.Visible;
		public const ViewStates Invisible = ViewStates.Invisible;
		public const ViewStates Gone = ViewStates.Gone;

		readonly Dictionary<int, Java.Lang.Object> m_keyedTags = new Dictionary<int, Java.Lang.Object>();
		IOnTouchListener m_touchListener;
		IOnClickListener m_clickListener;
		int m_left, m_top, m_right, m_bottom;

		public View(Context context) { Context = context; }
		public View(Context context, IAttributeSet attrs) : this(context) { ApplyAttributes(attrs); }
		/// <summary>
		/// The defStyle argument is ignored; Android applies that default style's attributes.
		/// </summary>
		public View(Context context, IAttributeSet attrs, int defStyle) : this(context, attrs) { }
		protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Context Context { get; }
		public virtual int Id { get; set; } = -1;
		public ViewGroup Parent { get; internal set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public virtual ViewStates Visibility { get; set; } = ViewStates.Visible;
		public virtual bool Enabled { get; set; } = true;
		public virtual bool Selected { get; set; }
		public bool Activated { get; set; }
		public bool Pressed { get; set; }
		public bool Clickable { get; set; }
		public bool LongClickable { get; set; }
		public bool Focusable { get; set; }
		public bool FocusableInTouchMode { get; set; }
		public bool HapticFeedbackEnabled { get; set; } = true;
		public bool KeepScreenOn { get; set; }
		public float Alpha { get; set; } = 1f;
		public float TranslationX { get; set; }
		public float TranslationY { get; set; }
		public float ScaleX { get; set; } = 1f;
		public float ScaleY { get; set; } = 1f;
		public float Rotation { get; set; }
		public float PivotX { get; set; }
		public float PivotY { get; set; }
		public float Elevation { get; set; }
		public virtual float GetX() => m_left + TranslationX;
		public virtual float GetY() => m_top + TranslationY;
		public virtual void SetX(float x) => TranslationX = x - m_left;
		public virtual void SetY(float y) => TranslationY = y - m_top;
		public Java.Lang.Object Tag { get; set; }
		public string ContentDescription { get; set; }
		public Drawable Background { get; set; }
		public int PaddingLeft { get; private set; }
		public int PaddingTop { get; private set; }
		public int PaddingRight { get; private set; }
		public int PaddingBottom { get; private set; }
		public StatusBarVisibility SystemUiVisibility { get; set; }
		public int ScrollX { get; set; }
		public int ScrollY { get; set; }

		public int Left { get => m_left; set => m_left = value; }
		public int Top { get => m_top; set => m_top = value; }
		public int Right { get => m_right; set => m_right = value; }
		public int Bottom { get => m_bottom; set => m_bottom = value; }
		public int Width => m_right - m_left;
		public int Height => m_bottom - m_top;
		public int MeasuredWidth { get; private set; }
		public int MeasuredHeight { get; private set; }
		public bool IsShown => Visibility == ViewStates.Visible && (Parent == null || Parent.IsShown);
		public bool IsAttachedToWindow => RootView is ViewGroup root && root.IsWindowRoot;
		public View RootView { get { View v = this; while (v.Parent != null) v = v.Parent; return v; } }
		public Android.Content.Res.Resources Resources => Context.Resources;
		public Handler Handler => new Handler(Looper.MainLooper);
		public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();

		public event EventHandler Click;
		public event EventHandler<LongClickEventArgs> LongClick;
		public event EventHandler<TouchEventArgs> Touch;
		public event EventHandler<FocusChangeEventArgs> FocusChange;
		public event EventHandler<DragEventArgs> Drag;
		public event EventHandler<LayoutChangeEventArgs> LayoutChange;
		public event EventHandler<KeyEventArgs> KeyPress;

		/// <summary>The window token of the activity the view belongs to.</summary>
		public IBinder WindowToken => (Context as Android.App.Activity)?.Window.Token;

		public bool IsFocused => (Context as Android.App.Activity)?.CurrentFocus == this;

		void ApplyAttributes(IAttributeSet attrs)
		{
			if (attrs == null)
				return;
			var id = attrs.GetAttributeResourceValue(AttributeSet.AndroidNs, "id", -1);
			if (id != -1)
				Id = id;
			var visibility = attrs.GetAttributeValue(AttributeSet.AndroidNs, "visibility");
			if (visibility == "gone")
				Visibility = ViewStates.Gone;
			else if (visibility == "invisible")
				Visibility = ViewStates.Invisible;
			if (attrs.GetAttributeValue(AttributeSet.AndroidNs, "enabled") == "false")
				Enabled = false;
		}

		public bool RequestFocus()
		{
			if (Context is Android.App.Activity activity)
			{
				var previous = activity.CurrentFocus;
				activity.CurrentFocus = this;
				if (previous != this)
				{
					previous?.FocusChange?.Invoke(previous, new FocusChangeEventArgs(false));
					FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
				}
			}
			return Context is Android.App.Activity;
		}

		public void ClearFocus()
		{
			if (Context is Android.App.Activity activity && activity.CurrentFocus == this)
			{
				activity.CurrentFocus = null;
				FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
			}
		}

		public virtual bool PerformClick()
		{
			var handler = Click;
			handler?.Invoke(this, EventArgs.Empty);
			m_clickListener?.OnClick(this);
			return handler != null || m_clickListener != null;
		}

		public bool PerformLongClick()
		{
			var args = new LongClickEventArgs(true);
			LongClick?.Invoke(this, args);
			return LongClick != null && args.Handled;
		}

		public void SetOnClickListener(IOnClickListener listener) => m_clickListener = listener;
		public void SetOnDragListener(IOnDragListener listener) { m_dragListener = listener; }
		IOnDragListener m_dragListener;
		public TouchDelegate TouchDelegate { get; set; }
		public void SetOnTouchListener(IOnTouchListener listener) => m_touchListener = listener;

		/// <summary>Delivers a touch: the touch listener/event first, then OnTouchEvent.</summary>
		public virtual bool DispatchTouchEvent(MotionEvent e)
		{
			if (m_touchListener != null && Enabled && m_touchListener.OnTouch(this, e))
				return true;
			if (Touch != null && Enabled)
			{
				var args = new TouchEventArgs(true, e);
				Touch(this, args);
				if (args.Handled)
					return true;
			}
			return OnTouchEvent(e);
		}

		/// <summary>As on a device, a finger lifted off the view (beyond the touch slop) clicks nothing.</summary>
		public virtual bool OnTouchEvent(MotionEvent e)
		{
			var slop = ViewConfiguration.Get(Context).ScaledTouchSlop;
			if (Enabled && (Clickable || Click != null) && e.Action == MotionEventActions.Up
				&& e.GetX() >= -slop && e.GetY() >= -slop && e.GetX() < Width + slop && e.GetY() < Height + slop)
				return PerformClick();
			return false;
		}

		public bool DispatchDragEvent(DragEvent e)
		{
			if (m_dragListener != null)
				return m_dragListener.OnDrag(this, e);
			var args = new DragEventArgs(true, e);
			Drag?.Invoke(this, args);
			return Drag != null && args.Handled;
		}

		public bool StartDrag(ClipData data, DragShadowBuilder shadowBuilder, Java.Lang.Object myLocalState, int flags)
		{
			DragEvent.Current = myLocalState;
			DragEvent.CurrentClip = data;
			// No system drag is started and no drag events go to any view. Only the local state
			// and clip are stored for DragEvents built later. Android dispatches Started and Ended
			// events to the views.
			return true;
		}

		public bool StartDragAndDrop(ClipData data, DragShadowBuilder shadowBuilder, Java.Lang.Object myLocalState, int flags) => StartDrag(data, shadowBuilder, myLocalState, flags);

		public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
		public void SetBackgroundResource(int resid) => Background = new ResourceDrawable(resid);
		public void SetBackgroundDrawable(Drawable drawable) => Background = drawable;
		public void SetPadding(int left, int top, int right, int bottom) { PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom; }
		public void SetTag(int key, Java.Lang.Object tag) => m_keyedTags[key] = tag;
		public Java.Lang.Object GetTag(int key) => m_keyedTags.TryGetValue(key, out var tag) ? tag : null;

		public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;
		public View FindViewById(int id) => FindViewTraversal(id);
		internal virtual View FindViewTraversal(int id) => Id == id ? this : null;
		public View FindViewWithTag(Java.Lang.Object tag) => FindViewWithTagTraversal(tag?.ToString());
		internal virtual View FindViewWithTagTraversal(string tag) => Tag?.ToString() == tag ? this : null;

		bool m_drawPending;

		/// <summary>As on Android, an invalidated view that is shown is drawn in the next frame (OnDraw, on a canvas of its
		/// size that keeps nothing).</summary>
		public void Invalidate()
		{
			if (m_drawPending)
				return;
			m_drawPending = true;
			Post(() =>
			{
				m_drawPending = false;
				if (IsShown && IsAttachedToWindow && Width > 0 && Height > 0)
					Draw(new Canvas(Width, Height));
			});
		}

		public void Invalidate(Rect dirty) => Invalidate();
		public void PostInvalidate() => Invalidate();
		/// <summary>
		/// This does nothing in this stub; Android schedules a new measure and layout pass for the
		/// view tree.
		/// </summary>
		public virtual void RequestLayout() { }
		public void ForceLayout() { }
		public void BringToFront() { }
		public bool PerformHapticFeedback(FeedbackConstants feedbackConstant) => HapticFeedbackEnabled;

		public bool Post(Action action) { Handler.Post(action); return true; }
		public bool PostDelayed(Action action, long delayMillis) { Handler.PostDelayed(action, delayMillis); return true; }
		/// <summary>
		/// Nothing is removed here: a posted or delayed action still runs. Android drops pending
		/// callbacks for the action and its return value reflects that.
		/// </summary>
		public bool RemoveCallbacks(Action action) => true;

		public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

		protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			// The size part of each spec is taken whatever its mode. Android's default falls back
			// to the suggested minimum size for an Unspecified spec, so an Unspecified spec of 0
			// gives 0 here.
			SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpec.GetSize(heightMeasureSpec));
		}

		protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
		{
			MeasuredWidth = measuredWidth;
			MeasuredHeight = measuredHeight;
		}

		/// <summary>Places the view; a change of size calls OnSizeChanged, then OnLayout.</summary>
		public virtual void Layout(int l, int t, int r, int b)
		{
			int oldW = Width, oldH = Height;
			int oldL = m_left, oldT = m_top, oldR = m_right, oldB = m_bottom;
			m_left = l; m_top = t; m_right = r; m_bottom = b;
			bool changed = oldW != Width || oldH != Height;
			if (changed)
				OnSizeChanged(Width, Height, oldW, oldH);
			OnLayout(changed, l, t, r, b);
			if (oldL != l || oldT != t || oldR != r || oldB != b)
				LayoutChange?.Invoke(this, new LayoutChangeEventArgs(l, t, r, b, oldL, oldT, oldR, oldB));
		}

		protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }
		protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }
		protected virtual void OnDraw(Canvas canvas) { }
		public virtual void Draw(Canvas canvas) => OnDraw(canvas);
		protected virtual void OnAttachedToWindow() { }
		protected virtual void OnDetachedFromWindow() { }
		protected virtual void OnVisibilityChanged(View changedView, ViewStates visibility) { }
		public virtual void OnWindowFocusChanged(bool hasWindowFocus) { }
		protected virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }
		protected virtual void OnFinishInflate() { }
		internal void FinishInflate() => OnFinishInflate();
		/// <summary>As Android's dispatchAttachedToWindow: OnAttachedToWindow, then OnVisibilityChanged with the view's own visibility.</summary>
		internal void AttachedToWindow()
		{
			OnAttachedToWindow();
			OnVisibilityChanged(this, Visibility);
		}

		public void GetLocationOnScreen(int[] location) => GetLocationInWindow(location);

		public void GetLocationInWindow(int[] location)
		{
			int x = 0, y = 0;
			for (View v = this; v != null; v = v.Parent)
			{
				x += v.m_left + (int)v.TranslationX;
				y += v.m_top + (int)v.TranslationY;
			}
			location[0] = x;
			location[1] = y;
		}

		public bool GetGlobalVisibleRect(Rect r)
		{
			var location = new int[2];
			GetLocationInWindow(location);
			r.Set(location[0], location[1], location[0] + Width, location[1] + Height);
			return IsShown && Width > 0 && Height > 0;
		}

		public void GetHitRect(Rect outRect) => outRect.Set(m_left, m_top, m_right, m_bottom);
		public void GetDrawingRect(Rect outRect) => outRect.Set(ScrollX, ScrollY, ScrollX + Width, ScrollY + Height);

		/// <summary>
		/// The start and end events fire at once, one after the other, and no property changes over
		/// Duration. Android runs the animation over time, starting on a later frame.
		/// </summary>
		public void StartAnimation(Android.Views.Animations.Animation animation) => animation?.Run();
		public void ClearAnimation() { }
		public ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);

		public interface IOnClickListener : IJavaObject { void OnClick(View v); }
		public interface IOnDragListener : IJavaObject { bool OnDrag(View v, DragEvent e); }
		public interface IOnTouchListener : IJavaObject { bool OnTouch(View v, MotionEvent e); }
		public interface IOnLongClickListener : IJavaObject { bool OnLongClick(View v); }

		public class LongClickEventArgs : EventArgs
		{
			public LongClickEventArgs(bool handled) { Handled = handled; }
			public bool Handled { get; set; }
		}

		public class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
			public bool Handled { get; set; }
			public MotionEvent Event { get; }
		}

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
			public bool HasFocus { get; }
		}

		public class DragEventArgs : EventArgs
		{
			public DragEventArgs(bool handled, DragEvent e) { Handled = handled; Event = e; }
			public bool Handled { get; set; }
			public DragEvent Event { get; }
			public bool Result { get => Handled; set => Handled = value; }
		}

		public class KeyEventArgs : EventArgs
		{
			public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e) { Handled = handled; KeyCode = keyCode; Event = e; }
			public bool Handled { get; set; }
			public Keycode KeyCode { get; }
			public KeyEvent Event { get; }
		}

		public class LayoutChangeEventArgs : EventArgs
		{
			public LayoutChangeEventArgs(int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
			{
				Left = left; Top = top; Right = right; Bottom = bottom; OldLeft = oldLeft; OldTop = oldTop; OldRight = oldRight; OldBottom = oldBottom;
			}
			public int Left { get; } public int Top { get; } public int Right { get; } public int Bottom { get; }
			public int OldLeft { get; } public int OldTop { get; } public int OldRight { get; } public int OldBottom { get; }
		}

		public class DragShadowBuilder : Java.Lang.Object
		{
			public DragShadowBuilder(View view) { View = view; }
			public View View { get; }
		}

		public static class MeasureSpec
		{
			public static int GetSize(int measureSpec) => measureSpec & 0x3FFFFFFF;
			public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & unchecked((int)0xC0000000));
			public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;
		}
	}

	public enum FeedbackConstants { LongPress = 0, VirtualKey = 1, KeyboardTap = 3 }

	public enum Keycode { Back = 4, Enter = 66, Menu = 82, Search = 84 }

	public class ViewTreeObserver : Java.Lang.Object
	{
		public event EventHandler GlobalLayout;
		public bool IsAlive => true;
		internal void RaiseGlobalLayout() => GlobalLayout?.Invoke(this, EventArgs.Empty);
		public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => GlobalLayout += (s, e) => listener.OnGlobalLayout();
		/// <summary>
		/// Neither removal method detaches anything: a listener added through
		/// AddOnGlobalLayoutListener keeps being called, unlike Android, which stops calling it.
		/// </summary>
		public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener listener) { }
		public void RemoveGlobalOnLayoutListener(IOnGlobalLayoutListener listener) { }
		public interface IOnGlobalLayoutListener : IJavaObject { void OnGlobalLayout(); }
	}

	public class ViewPropertyAnimator : Java.Lang.Object
	{
		readonly View m_view;
		internal ViewPropertyAnimator(View view) { m_view = view; }
		/// <summary>
		/// These setters apply the final value at once. Android animates toward it over the
		/// duration after Start.
		/// </summary>
		public ViewPropertyAnimator Alpha(float value) { m_view.Alpha = value; return this; }
		public ViewPropertyAnimator TranslationX(float value) { m_view.TranslationX = value; return this; }
		public ViewPropertyAnimator TranslationY(float value) { m_view.TranslationY = value; return this; }
		public ViewPropertyAnimator SetDuration(long duration) => this;
		/// <summary>
		/// The end action runs immediately, before Start is even called. Android runs it once the
		/// animation ends.
		/// </summary>
		public ViewPropertyAnimator WithEndAction(Java.Lang.IRunnable runnable) { runnable.Run(); return this; }
		public void Start() { }
	}

	/// <summary>A drag in progress: the local state given to StartDrag, and the position.</summary>
	public class DragEvent : Java.Lang.Object
	{
		internal static Java.Lang.Object Current;
		internal static ClipData CurrentClip;

		public DragEvent(DragAction action, float x, float y) { Action = action; X = x; Y = y; LocalState = Current; ClipData = action == DragAction.Drop ? CurrentClip : null; ClipDescription = CurrentClip?.Description; }

		public ClipData ClipData { get; }
		public ClipDescription ClipDescription { get; }

		public DragAction Action { get; }
		public float X { get; }
		public float Y { get; }
		public Java.Lang.Object LocalState { get; }
		public bool Result { get; internal set; }
	}

	public class ClipData : Java.Lang.Object
	{
		readonly System.Collections.Generic.List<Item> m_items = new System.Collections.Generic.List<Item>();

		public ClipData(string label, string[] mimeTypes, Item item) { Description = new ClipDescription(label, mimeTypes); m_items.Add(item); }

		public ClipDescription Description { get; }
		public int ItemCount => m_items.Count;
		public Item GetItemAt(int index) => m_items[index];
		public void AddItem(Item item) => m_items.Add(item);
		public static ClipData NewPlainText(string label, string text) => new ClipData(label, new[] { "text/plain" }, new Item(text));

		public class Item : Java.Lang.Object
		{
			public Item(string text) { Text = text; }
			public string Text { get; }
		}
	}

	public class ClipDescription : Java.Lang.Object
	{
		readonly string[] m_mimeTypes;
		public ClipDescription(string label, string[] mimeTypes) { Label = label; m_mimeTypes = mimeTypes ?? new string[0]; }
		public string Label { get; }
		public int MimeTypeCount => m_mimeTypes.Length;
		public string GetMimeType(int index) => m_mimeTypes[index];
		public bool HasMimeType(string mimeType) => System.Array.IndexOf(m_mimeTypes, mimeType) >= 0;
	}

	public class ViewGroup : View
	{
		readonly List<View> m_children = new List<View>();

		public ViewGroup(Context context) : base(context) { }
		public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ViewGroup(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs) { }
		protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		/// <summary>True for the content root of an activity's window.</summary>
		internal bool IsWindowRoot { get; set; }

		public int ChildCount => m_children.Count;
		public bool MotionEventSplittingEnabled { get; set; }
		public bool ClipChildren { get; set; } = true;
		public bool ClipToPadding { get; set; } = true;
		public DescendantFocusability DescendantFocusability { get; set; }
		public View GetChildAt(int index) => index >= 0 && index < m_children.Count ? m_children[index] : null;
		public int IndexOfChild(View child) => m_children.IndexOf(child);

		public void AddView(View child) => AddView(child, -1);
		public void AddView(View child, LayoutParams lp) { child.LayoutParameters = lp; AddView(child, -1); }
		public void AddView(View child, int width, int height) => AddView(child, new LayoutParams(width, height));
		public void AddView(View child, int index, LayoutParams lp) { child.LayoutParameters = lp; AddView(child, index); }

		public virtual void AddView(View child, int index)
		{
			if (child.Parent != null)
				throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
			child.Parent = this;
			if (index < 0 || index > m_children.Count)
				m_children.Add(child);
			else
				m_children.Insert(index, child);
			if (child.LayoutParameters == null)
				child.LayoutParameters = GenerateDefaultLayoutParams();
			if (IsAttachedToWindow)
			{
				child.AttachTree();
				// As Android's next layout pass (requestLayout): after the current message the group lays out its children.
				Post(() => Layout(Left, Top, Right, Bottom));
			}
		}

		protected virtual LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

		/// <summary>
		/// A removed child attached to a window gets no OnDetachedFromWindow call here, unlike
		/// Android.
		/// </summary>
		public virtual void RemoveView(View view)
		{
			if (m_children.Remove(view))
				view.Parent = null;
		}

		public void RemoveViewAt(int index) => RemoveView(m_children[index]);

		public virtual void RemoveAllViews()
		{
			foreach (var child in m_children)
				child.Parent = null;
			m_children.Clear();
		}

		internal override View FindViewTraversal(int id)
		{
			if (Id == id)
				return this;
			foreach (var child in m_children)
			{
				var found = child.FindViewTraversal(id);
				if (found != null)
					return found;
			}
			return null;
		}

		internal IReadOnlyList<View> Children => m_children;

		internal override View FindViewWithTagTraversal(string tag)
		{
			if (Tag?.ToString() == tag)
				return this;
			foreach (var child in m_children)
			{
				var found = child.FindViewWithTagTraversal(tag);
				if (found != null)
					return found;
			}
			return null;
		}

		public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;
		public virtual void RequestDisallowInterceptTouchEvent(bool disallowIntercept) { }

		/// <summary>Offers the touch to the group first (OnInterceptTouchEvent), then to the child under the point (the
		/// one on the way to the event's target view, when the host gives one).</summary>
		public override bool DispatchTouchEvent(MotionEvent e)
		{
			if (!OnInterceptTouchEvent(e))
			{
				for (int i = m_children.Count - 1; i >= 0; i--)
				{
					var child = m_children[i];
					if (child.Visibility != ViewStates.Visible || (e.Target != null ? !Holds(child, e.Target) : child.Width > 0 && (e.GetX() < child.Left || e.GetX() >= child.Right || e.GetY() < child.Top || e.GetY() >= child.Bottom)))
						continue;
					if (child.DispatchTouchEvent(e.Offset(-child.Left, -child.Top)))
						return true;
				}
			}
			return base.DispatchTouchEvent(e);
		}

		static bool Holds(View child, View target)
		{
			for (var v = target; v != null; v = v.Parent)
				if (v == child)
					return true;
			return false;
		}

		/// <summary>A child not placed yet is measured and placed filling the group.</summary>
		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			foreach (var child in m_children)
				if (child.Width == 0 && child.Height == 0 && child.Visibility != ViewStates.Gone)
				{
					child.Measure(MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly));
					child.Layout(0, 0, r - l, b - t);
				}
		}

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int FillParent = -1;
			public const int WrapContent = -2;

			public LayoutParams(int width, int height) { Width = width; Height = height; }
			public LayoutParams(LayoutParams source) { Width = source.Width; Height = source.Height; }
			public LayoutParams(Context c, IAttributeSet attrs) : this(WrapContent, WrapContent) { }

			public int Width { get; set; }
			public int Height { get; set; }
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height) { }
			public MarginLayoutParams(LayoutParams source) : base(source) { }

			public int LeftMargin { get; set; }
			public int TopMargin { get; set; }
			public int RightMargin { get; set; }
			public int BottomMargin { get; set; }

			public void SetMargins(int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
		}
	}

	public enum DescendantFocusability { BeforeDescendants = 131072, AfterDescendants = 262144, BlockDescendants = 393216 }

	internal static class ViewTreeExtensions
	{
		/// <summary>Calls OnAttachedToWindow on the view and its descendants.</summary>
		public static void AttachTree(this View view)
		{
			view.AttachedToWindow();
			if (view is ViewGroup group)
				foreach (var child in new List<View>(group.Children))
					child.AttachTree();
		}
	}
}

namespace Android.Views.Animations
{
	public class Animation : Java.Lang.Object
	{
		public long Duration { get; set; }
		public bool FillAfter { get; set; }
		public event EventHandler<AnimationEndEventArgs> AnimationEnd;
		public event EventHandler<AnimationStartEventArgs> AnimationStart;
		internal void Run()
		{
			AnimationStart?.Invoke(this, new AnimationStartEventArgs(this));
			AnimationEnd?.Invoke(this, new AnimationEndEventArgs(this));
		}
		public class AnimationEndEventArgs : EventArgs { public AnimationEndEventArgs(Animation animation) { Animation = animation; } public Animation Animation { get; } }
		public class AnimationStartEventArgs : EventArgs { public AnimationStartEventArgs(Animation animation) { Animation = animation; } public Animation Animation { get; } }
	}

	public static class AnimationUtils
	{
		/// <summary>
		/// The id is never read and an empty Animation is always returned. Android loads the
		/// animation resource and throws Resources.NotFoundException for an unknown id.
		/// </summary>
		public static Animation LoadAnimation(Context context, int id) => new Animation();
	}
}
