// Stand-in for android.widget adapters and adapter views (Mono.Android binding): BaseAdapter/ArrayAdapter, and
// ListView/Spinner which build one row view per adapter position (GetView) whenever the adapter is set or notifies a
// change, so rows can be found and clicked. Item clicks and selections fire from PerformItemClick/SetSelection.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Database
{
	public abstract class DataSetObserver : Java.Lang.Object
	{
		public virtual void OnChanged() { }
		public virtual void OnInvalidated() { }
	}
}

namespace Android.Widget
{
	public interface IAdapter : IJavaObject
	{
		int Count { get; }
		Java.Lang.Object GetItem(int position);
		long GetItemId(int position);
		View GetView(int position, View convertView, ViewGroup parent);
		bool IsEmpty { get; }
		void RegisterDataSetObserver(Android.Database.DataSetObserver observer);
		void UnregisterDataSetObserver(Android.Database.DataSetObserver observer);
	}

	public interface IListAdapter : IAdapter { }

	public interface ISpinnerAdapter : IAdapter
	{
		View GetDropDownView(int position, View convertView, ViewGroup parent);
	}

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
	{
		readonly List<Android.Database.DataSetObserver> m_observers = new List<Android.Database.DataSetObserver>();

		protected BaseAdapter() { }
		protected BaseAdapter(IntPtr javaReference, JniHandleOwnership transfer) { }

		public abstract int Count { get; }
		public abstract Java.Lang.Object GetItem(int position);
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);
		public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);
		public virtual bool IsEmpty => Count == 0;
		public virtual bool HasStableIds => false;
		public virtual int ViewTypeCount => 1;
		public virtual int GetItemViewType(int position) => 0;
		public virtual bool IsEnabled(int position) => true;

		public void RegisterDataSetObserver(Android.Database.DataSetObserver observer) { lock (m_observers) m_observers.Add(observer); }
		public void UnregisterDataSetObserver(Android.Database.DataSetObserver observer) { lock (m_observers) m_observers.Remove(observer); }

		public virtual void NotifyDataSetChanged()
		{
			Android.Database.DataSetObserver[] observers;
			lock (m_observers) observers = m_observers.ToArray();
			foreach (var observer in observers)
				observer.OnChanged();
		}

		public void NotifyDataSetInvalidated()
		{
			Android.Database.DataSetObserver[] observers;
			lock (m_observers) observers = m_observers.ToArray();
			foreach (var observer in observers)
				observer.OnInvalidated();
		}
	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this[int position] { get; }
		public override Java.Lang.Object GetItem(int position) => this[position] as Java.Lang.Object ?? new Java.Lang.String(this[position]?.ToString());
	}

	/// <summary>Rows from a list of items: each row is the layout given (a TextView, or holding textViewResourceId) showing ToString().</summary>
	public class ArrayAdapter<T> : BaseAdapter
	{
		readonly Context m_context;
		readonly int m_resource, m_textViewId;
		readonly List<T> m_items;

		public ArrayAdapter(Context context, int textViewResourceId) : this(context, textViewResourceId, 0, new List<T>()) { }
		public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : this(context, textViewResourceId, 0, objects) { }
		public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : this(context, textViewResourceId, 0, objects) { }
		public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects)
		{
			m_context = context;
			m_resource = resource;
			m_textViewId = textViewResourceId;
			m_items = objects == null ? new List<T>() : new List<T>(objects);
		}

		public Context Context => m_context;
		public override int Count => m_items.Count;
		public T GetItemAt(int position) => m_items[position];
		public override Java.Lang.Object GetItem(int position) => m_items[position] as Java.Lang.Object ?? new Java.Lang.String(m_items[position]?.ToString());
		public override long GetItemId(int position) => position;
		public int GetPosition(T item) => m_items.IndexOf(item);
		public virtual void Add(T item) { m_items.Add(item); NotifyDataSetChanged(); }
		public void AddAll(ICollection<T> items) { m_items.AddRange(items); NotifyDataSetChanged(); }
		public void Insert(T item, int index) { m_items.Insert(index, item); NotifyDataSetChanged(); }
		public void Remove(T item) { m_items.Remove(item); NotifyDataSetChanged(); }
		public virtual void Clear() { m_items.Clear(); NotifyDataSetChanged(); }
		/// <summary>
		/// The resource is ignored, so drop-down rows use the same layout as GetView, unlike
		/// Android, which inflates this layout for them.
		/// </summary>
		public void SetDropDownViewResource(int resource) { }

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			View view = convertView;
			if (view == null)
			{
				var layoutName = Android.Content.Res.AppResources.GetName("Layout", m_resource);
				view = layoutName == null ? new TextView(m_context) : LayoutInflater.From(m_context).Inflate(m_resource, parent, false);
			}
			var textView = m_textViewId == 0 ? view as TextView : view.FindViewById<TextView>(m_textViewId);
			if (textView != null)
				textView.Text = m_items[position]?.ToString();
			return view;
		}
	}

	public abstract class AdapterView : ViewGroup
	{
		protected AdapterView(Context context) : base(context) { }
		protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public const int InvalidPosition = -1;

		public event EventHandler<ItemClickEventArgs> ItemClick;
		public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
		public event EventHandler<ItemSelectedEventArgs> ItemSelected;
		public event EventHandler<NothingSelectedEventArgs> NothingSelected;

		public IOnItemClickListener OnItemClickListener { get; set; }
		public IOnItemSelectedListener OnItemSelectedListener { get; set; }
		public virtual int SelectedItemPosition { get; protected set; } = InvalidPosition;
		/// <summary>
		/// Unlike Android, where this follows the scroll offset, it is always 0 here because every
		/// row is a child view.
		/// </summary>
		public int FirstVisiblePosition => 0;
		public int LastVisiblePosition => ChildCount - 1;
		public View EmptyView { get; set; }

		public abstract IAdapter RawAdapter { get; }
		public int Count => RawAdapter?.Count ?? 0;
		public Java.Lang.Object SelectedItem => SelectedItemPosition >= 0 && SelectedItemPosition < Count ? RawAdapter.GetItem(SelectedItemPosition) : null;
		public Java.Lang.Object GetItemAtPosition(int position) => RawAdapter?.GetItem(position);
		public long GetItemIdAtPosition(int position) => RawAdapter?.GetItemId(position) ?? -1;
		public int GetPositionForView(View view)
		{
			for (View v = view; v != null; v = v.Parent)
				if (v.Parent == this)
					return IndexOfChild(v);
			return InvalidPosition;
		}

		public virtual bool PerformItemClick(View view, int position, long id)
		{
			view ??= GetChildAt(position);
			ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
			OnItemClickListener?.OnItemClick(this, view, position, id);
			return ItemClick != null || OnItemClickListener != null;
		}

		public bool PerformItemLongClick(int position)
		{
			var args = new ItemLongClickEventArgs(true, this, GetChildAt(position), position, GetItemIdAtPosition(position));
			ItemLongClick?.Invoke(this, args);
			return ItemLongClick != null && args.Handled;
		}

		public virtual void SetSelection(int position)
		{
			SelectedItemPosition = position;
			// Listeners fire at once and again for an unchanged position, whereas Android reports
			// a selection after layout and only when it differs from the last one.
			if (position >= 0 && position < Count)
			{
				ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, GetChildAt(position), position, GetItemIdAtPosition(position)));
				OnItemSelectedListener?.OnItemSelected(this, GetChildAt(position), position, GetItemIdAtPosition(position));
			}
			else
			{
				NothingSelected?.Invoke(this, new NothingSelectedEventArgs(this));
				OnItemSelectedListener?.OnNothingSelected(this);
			}
		}

		/// <summary>Rebuilds one row view per adapter position.</summary>
		internal void Rebuild()
		{
			var adapter = RawAdapter;
			RemoveAllViews();
			if (adapter == null)
				return;
			// Every position gets a fresh row with a null convertView, unlike Android, which
			// creates only visible rows and recycles them.
			for (int i = 0; i < adapter.Count; i++)
				AddView(adapter.GetView(i, null, this));
			if (EmptyView != null)
				EmptyView.Visibility = adapter.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
		}

		internal sealed class RebuildObserver : Android.Database.DataSetObserver
		{
			readonly AdapterView m_view;
			public RebuildObserver(AdapterView view) { m_view = view; }
			public override void OnChanged() => m_view.Post(m_view.Rebuild);
			public override void OnInvalidated() => m_view.Post(m_view.Rebuild);
		}

		public interface IOnItemClickListener : IJavaObject { void OnItemClick(AdapterView parent, View view, int position, long id); }

		public interface IOnItemSelectedListener : IJavaObject
		{
			void OnItemSelected(AdapterView parent, View view, int position, long id);
			void OnNothingSelected(AdapterView parent);
		}

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}

		public class ItemLongClickEventArgs : EventArgs
		{
			public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) { Handled = handled; Parent = parent; View = view; Position = position; Id = id; }
			public bool Handled { get; set; }
			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}

		public class ItemSelectedEventArgs : EventArgs
		{
			public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}

		public class NothingSelectedEventArgs : EventArgs
		{
			public NothingSelectedEventArgs(AdapterView parent) { Parent = parent; }
			public AdapterView Parent { get; }
		}
	}

	public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
	{
		T m_adapter;
		RebuildObserver m_observer;

		protected AdapterView(Context context) : base(context) { }
		protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public override IAdapter RawAdapter => m_adapter;

		public virtual T Adapter
		{
			get => m_adapter;
			set
			{
				if (m_adapter != null && m_observer != null)
					m_adapter.UnregisterDataSetObserver(m_observer);
				m_adapter = value;
				if (m_adapter != null)
					m_adapter.RegisterDataSetObserver(m_observer ??= new RebuildObserver(this));
				Rebuild();
			}
		}
	}

	public enum ScrollState { Idle = 0, TouchScroll = 1, Fling = 2 }

	public enum ChoiceMode { None = 0, Single = 1, Multiple = 2 }

	public abstract class AbsListView : AdapterView<IListAdapter>
	{
		protected AbsListView(Context context) : base(context) { }
		protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public ChoiceMode ChoiceMode { get; set; }
		public bool FastScrollEnabled { get; set; }
		public bool SmoothScrollbarEnabled { get; set; }
		public bool ScrollingCacheEnabled { get; set; }
		public int CheckedItemPosition { get; private set; } = InvalidPosition;
		IOnScrollListener m_scrollListener;
		public event EventHandler<ScrollEventArgs> Scroll;
		public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;

		public void SetOnScrollListener(IOnScrollListener listener)
		{
			m_scrollListener = listener;
			ReportScroll();
		}

		/// <summary>
		/// ChoiceMode is not consulted, so checking works even in None, where Android ignores
		/// SetItemChecked.
		/// </summary>
		public void SetItemChecked(int position, bool value) => CheckedItemPosition = value ? position : (CheckedItemPosition == position ? InvalidPosition : CheckedItemPosition);
		public bool IsItemChecked(int position) => CheckedItemPosition == position;
		/// <summary>
		/// The position is ignored; only a scroll report covering all rows is raised.
		/// </summary>
		public void SmoothScrollToPosition(int position) => ReportScroll();
		public void SetSelectionFromTop(int position, int y) => ReportScroll();

		/// <summary>Every row counts as visible (nothing is drawn), so a scroll reports all rows.</summary>
		internal void ReportScroll()
		{
			Scroll?.Invoke(this, new ScrollEventArgs(this, 0, Count, Count));
			m_scrollListener?.OnScroll(this, 0, Count, Count);
		}

		/// <summary>The user scrolls to the end of the list.</summary>
		public void ScrollToEnd()
		{
			ScrollStateChanged?.Invoke(this, new ScrollStateChangedEventArgs(this, ScrollState.TouchScroll));
			m_scrollListener?.OnScrollStateChanged(this, ScrollState.TouchScroll);
			ReportScroll();
			ScrollStateChanged?.Invoke(this, new ScrollStateChangedEventArgs(this, ScrollState.Idle));
			m_scrollListener?.OnScrollStateChanged(this, ScrollState.Idle);
		}

		public interface IOnScrollListener : IJavaObject
		{
			void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount);
			void OnScrollStateChanged(AbsListView view, ScrollState scrollState);
		}

		public class ScrollEventArgs : EventArgs
		{
			public ScrollEventArgs(AbsListView view, int first, int visible, int total) { View = view; FirstVisibleItem = first; VisibleItemCount = visible; TotalItemCount = total; }
			public AbsListView View { get; }
			public int FirstVisibleItem { get; }
			public int VisibleItemCount { get; }
			public int TotalItemCount { get; }
		}

		public class ScrollStateChangedEventArgs : EventArgs
		{
			public ScrollStateChangedEventArgs(AbsListView view, ScrollState scrollState) { View = view; ScrollState = scrollState; }
			public AbsListView View { get; }
			public ScrollState ScrollState { get; }
		}
	}

	public class ListView : AbsListView
	{
		public ListView(Context context) : base(context) { }
		public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public int DividerHeight { get; set; }
		public bool TextFilterEnabled { get; set; }
		public Android.Graphics.Drawables.Drawable Divider { get; set; }
		/// <summary>
		/// Footers and headers are dropped, so they never become rows, unlike Android, where they
		/// occupy positions in the list.
		/// </summary>
		public void AddFooterView(View v) { }
		/// <summary>
		/// This always returns true, whereas Android returns false for a view that was never added
		/// as a footer.
		/// </summary>
		public bool RemoveFooterView(View v) => true;
		public void AddHeaderView(View v) { }
	}

	public class GridView : AbsListView
	{
		public GridView(Context context) : base(context) { }
		public GridView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public int NumColumns { get; set; }
	}

	public class AbsSpinner : AdapterView<ISpinnerAdapter>
	{
		public AbsSpinner(Context context) : base(context) { }
		public AbsSpinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class Spinner : AbsSpinner
	{
		public Spinner(Context context) : base(context) { }
		public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public string Prompt { get; set; }

		/// <summary>Like a device, a new adapter selects its first item (the selection event follows on the UI thread).</summary>
		public override ISpinnerAdapter Adapter
		{
			get => base.Adapter;
			set
			{
				base.Adapter = value;
				if (value != null && value.Count > 0)
					Post(() => { if (SelectedItemPosition == InvalidPosition) SetSelection(0); });
			}
		}

		/// <summary>A click opens the drop-down list (nothing to show here).</summary>
		public override bool PerformClick() => base.PerformClick() || true;
	}
}
