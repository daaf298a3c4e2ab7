// Stand-in for the Android Support Library v4 (Xamarin.Android.Support.v4 binding): FragmentActivity, Fragment,
// ListFragment, FragmentManager/FragmentTransaction (a committed transaction runs on the UI thread: an added
// fragment goes through OnAttach, OnCreate, OnCreateView - its view is put in the container of that id - and
// OnActivityCreated, OnStart, OnResume; a removed one through the reverse), DrawerLayout, SlidingPaneLayout,
// SwipeRefreshLayout, ActionBarDrawerToggle and the compat helpers. Plain state; nothing is drawn or animated.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.App
{
	using View = Android.Views.View;

	public class FragmentActivity : Android.App.Activity
	{
		FragmentManager m_fragments;

		public FragmentActivity() { }
		protected FragmentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public FragmentManager SupportFragmentManager => m_fragments ??= new FragmentManager(this, null);

		/// <summary>As on Android, the transactions committed in OnCreate run when the activity starts.</summary>
		protected override void OnStart()
		{
			base.OnStart();
			SupportFragmentManager.DispatchStart();
		}

		protected override void OnResume()
		{
			base.OnResume();
			SupportFragmentManager.DispatchResume();
		}

		protected override void OnPause()
		{
			m_fragments?.PauseAll();
			base.OnPause();
		}

		protected override void OnDestroy()
		{
			m_fragments?.DestroyAll();
			base.OnDestroy();
		}

		public override void OnLowMemory()
		{
			base.OnLowMemory();
			m_fragments?.ForEach(f => f.OnLowMemory());
		}

		public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
		{
			base.OnConfigurationChanged(newConfig);
			m_fragments?.ForEach(f => f.OnConfigurationChanged(newConfig));
		}

		internal bool CreateFragmentMenus(IMenu menu) => m_fragments?.CreateMenus(menu, MenuInflater) ?? false;

		internal void PrepareFragmentMenus(IMenu menu) => m_fragments?.PrepareMenus(menu);

		/// <summary>Back pops the fragment back stack first, then finishes the activity.</summary>
		public override void OnBackPressed()
		{
			if (m_fragments?.PopBackStackImmediate() == true)
				return;
			base.OnBackPressed();
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if (m_fragments?.SelectMenuItem(item) == true)
				return true;
			return base.OnOptionsItemSelected(item);
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			m_fragments?.ForEach(f => f.DeliverResult(requestCode, resultCode, data));
		}
	}

	public class Fragment : Java.Lang.Object
	{
		FragmentManager m_children;

		public Fragment() { }
		protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public FragmentActivity Activity { get; internal set; }
		public Context Context => Activity;
		public View View { get; internal set; }
		public Bundle Arguments { get; set; }
		public string Tag { get; internal set; }
		public int Id { get; internal set; }
		public Fragment ParentFragment { get; internal set; }
		public FragmentManager FragmentManager { get; internal set; }
		public FragmentManager ChildFragmentManager => m_children ??= new FragmentManager(null, this);
		public bool IsAdded { get; internal set; }
		public bool IsHidden { get; internal set; }
		public bool IsResumed { get; internal set; }
		internal bool IsStarted { get; set; }
		internal bool IsViewDestroyed { get; set; }
		public bool IsDetached { get; internal set; }
		public bool IsRemoving { get; internal set; }
		public bool IsVisible => IsAdded && !IsHidden && View != null && View.Visibility == ViewStates.Visible;
		public bool RetainInstance { get; set; }
		bool m_hasOptionsMenu;

		/// <summary>Changing it on an added fragment rebuilds the activity's menu.</summary>
		public bool HasOptionsMenu
		{
			get => m_hasOptionsMenu;
			set
			{
				if (m_hasOptionsMenu == value)
					return;
				m_hasOptionsMenu = value;
				if (IsAdded)
					Activity?.InvalidateOptionsMenu();
			}
		}
		public bool UserVisibleHint { get; set; } = true;
		public Android.Content.Res.Resources Resources => Activity?.Resources ?? Android.Content.Res.Resources.Instance;
		public LayoutInflater LayoutInflater => LayoutInflater.From(Activity);
		internal FragmentManager ChildrenOrNull => m_children;

		public void SetHasOptionsMenu(bool hasMenu) { HasOptionsMenu = hasMenu; }
		public string GetString(int resId) => Resources.GetString(resId);
		public void StartActivity(Intent intent) => Activity.StartActivity(intent);
		public void StartActivityForResult(Intent intent, int requestCode) { m_pendingRequest = requestCode; Activity.StartActivityForResult(intent, requestCode); }
		int m_pendingRequest = -1;

		internal void DeliverResult(int requestCode, Result resultCode, Intent data)
		{
			if (requestCode == m_pendingRequest)
			{
				m_pendingRequest = -1;
				OnActivityResult(requestCode, (int)resultCode, data);
			}
			ChildrenOrNull?.ForEach(f => f.DeliverResult(requestCode, resultCode, data));
		}

		public virtual void OnAttach(Android.App.Activity activity) { }
		public virtual void OnAttach(Context context) { }
		public virtual void OnCreate(Bundle savedInstanceState) { }
		public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
		public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
		public virtual void OnActivityCreated(Bundle savedInstanceState) { }
		public virtual void OnStart() { }
		public virtual void OnResume() { }
		public virtual void OnPause() { }
		public virtual void OnStop() { }
		public virtual void OnDestroyView() { }
		public virtual void OnDestroy() { }
		public virtual void OnDetach() { }
		public virtual void OnSaveInstanceState(Bundle outState) { }
		public virtual void OnHiddenChanged(bool hidden) { }
		public virtual void OnLowMemory() { }
		public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }
		public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }
		public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
		public virtual void OnPrepareOptionsMenu(IMenu menu) { }
		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
	}

	/// <summary>A fragment shown in a dialog: its view (OnCreateView) is the dialog's content; the dialog shows when the
	/// fragment starts, and closing the dialog removes the fragment.</summary>
	public class DialogFragment : Fragment
	{
		public const int StyleNormal = 0;
		public const int StyleNoTitle = 1;
		public const int StyleNoFrame = 2;

		public Dialog Dialog { get; private set; }
		public bool Cancelable { get; set; } = true;

		/// <summary>
		/// Does nothing here; the support library applies the style and theme to the dialog it
		/// creates.
		/// </summary>
		public void SetStyle(int style, int theme) { }
		public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

		public void Show(FragmentManager manager, string tag) => manager.BeginTransaction().Add(this, tag).Commit();
		public int Show(FragmentTransaction transaction, string tag) => transaction.Add(this, tag).Commit();

		public void Dismiss()
		{
			Dialog?.Dismiss();
			if (IsAdded && !IsRemoving)
				FragmentManager?.BeginTransaction().Remove(this).Commit();
		}

		/// <summary>After OnCreateView: the dialog is made and takes the fragment's view.</summary>
		internal void CreateDialog()
		{
			Dialog = OnCreateDialog(null);
			if (View != null)
				Dialog.SetContentView(View);
			Dialog.DismissEvent += (s, e) => { if (IsAdded && !IsRemoving) FragmentManager?.BeginTransaction().Remove(this).Commit(); };
		}

		/// <summary>After OnStart.</summary>
		internal void ShowDialog()
		{
			Dialog.SetCancelable(Cancelable);
			Dialog.Show();
		}
	}

	/// <summary>A fragment showing a ListView (its default view) filled from ListAdapter; a row click calls OnListItemClick.</summary>
	public class ListFragment : Fragment
	{
		ListView m_list;
		IListAdapter m_adapter;

		public ListFragment() { }
		protected ListFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public ListView ListView
		{
			get
			{
				if (m_list == null && View != null)
				{
					m_list = View as ListView ?? View.FindViewById<ListView>(Android.Resource.Id.List);
					if (m_list != null)
						Hook();
				}
				return m_list;
			}
		}

		void Hook()
		{
			m_list.ItemClick += (s, e) => OnListItemClick(m_list, e.View, e.Position, e.Id);
			if (m_adapter != null)
				m_list.Adapter = m_adapter;
		}

		public IListAdapter ListAdapter
		{
			get => m_adapter;
			set
			{
				m_adapter = value;
				if (ListView != null)
					ListView.Adapter = value;
			}
		}

		public int SelectedItemPosition => ListView?.SelectedItemPosition ?? AdapterView.InvalidPosition;
		public void SetSelection(int position) => ListView?.SetSelection(position);
		public void SetListShown(bool shown) { if (ListView != null) ListView.Visibility = shown ? ViewStates.Visible : ViewStates.Gone; }
		/// <summary>
		/// Does nothing here; the support library shows the text in place of an empty list.
		/// </summary>
		public void SetEmptyText(string text) { }

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return new ListView(inflater.Context) { Id = Android.Resource.Id.List };
		}

		public virtual void OnListItemClick(ListView l, View v, int position, long id) { }

		public override void OnDestroyView()
		{
			m_list = null;
			base.OnDestroyView();
		}
	}

	public class FragmentManager : Java.Lang.Object
	{
		readonly FragmentActivity m_activity;
		readonly Fragment m_parent;
		readonly List<Fragment> m_fragments = new List<Fragment>();
		readonly Stack<List<Action>> m_backStack = new Stack<List<Action>>();

		/// <summary>A child manager made after its fragment started (or resumed) starts (resumes) what it is given.</summary>
		internal FragmentManager(FragmentActivity activity, Fragment parent) { m_activity = activity; m_parent = parent; m_started = parent?.IsStarted == true; m_resumed = parent?.IsResumed == true; }
		internal FragmentManager() { }

		FragmentActivity Host => m_activity ?? m_parent?.Activity;
		internal IReadOnlyList<Fragment> Fragments { get { lock (m_fragments) return m_fragments.ToList(); } }
		public int BackStackEntryCount => m_backStack.Count;
		public bool IsDestroyed => Host?.IsDestroyed ?? true;

		internal void ForEach(Action<Fragment> action) { foreach (var f in Fragments) action(f); }

		/// <summary>As on Android, each shown fragment with an options menu adds its items, then its child fragments add theirs.</summary>
		internal bool CreateMenus(IMenu menu, MenuInflater inflater)
		{
			var any = false;
			foreach (var fragment in Fragments.Where(f => !f.IsHidden))
			{
				if (fragment.HasOptionsMenu)
				{
					fragment.OnCreateOptionsMenu(menu, inflater);
					any = true;
				}
				any |= fragment.ChildrenOrNull?.CreateMenus(menu, inflater) ?? false;
			}
			return any;
		}

		internal void PrepareMenus(IMenu menu) => ForEach(f => { if (f.IsHidden) return; if (f.HasOptionsMenu) f.OnPrepareOptionsMenu(menu); f.ChildrenOrNull?.PrepareMenus(menu); });

		internal bool SelectMenuItem(IMenuItem item) => Fragments.Any(f => !f.IsHidden && ((f.HasOptionsMenu && f.OnOptionsItemSelected(item)) || f.ChildrenOrNull?.SelectMenuItem(item) == true));

		public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

		public Fragment FindFragmentById(int id) => Fragments.LastOrDefault(f => f.Id == id);
		public Fragment FindFragmentByTag(string tag) => Fragments.LastOrDefault(f => f.Tag == tag);

		readonly List<Action> m_pending = new List<Action>();

		internal void Enqueue(Action transaction) { lock (m_pending) m_pending.Add(transaction); }

		/// <summary>Runs the committed transactions not run yet (also those of the child managers of the fragments).</summary>
		public bool ExecutePendingTransactions()
		{
			bool ran = false;
			while (true)
			{
				Action next;
				lock (m_pending)
				{
					if (m_pending.Count == 0)
						break;
					next = m_pending[0];
					m_pending.RemoveAt(0);
				}
				next();
				ran = true;
			}
			foreach (var f in Fragments)
				ran |= f.ChildrenOrNull?.ExecutePendingTransactions() ?? false;
			return ran;
		}

		internal bool TryDequeue(Action transaction) { lock (m_pending) return m_pending.Remove(transaction); }

		public void PopBackStack() => new Handler(Looper.MainLooper).Post(() => PopBackStackImmediate());

		public bool PopBackStackImmediate()
		{
			if (m_backStack.Count == 0)
				return false;
			foreach (var undo in m_backStack.Pop().AsEnumerable().Reverse())
				undo();
			return true;
		}

		ViewGroup FindContainer(int id) => (m_parent != null ? m_parent.View?.FindViewById(id) : Host?.FindViewById(id)) as ViewGroup;

		internal void Add(Fragment fragment, int containerId, string tag)
		{
			fragment.Id = containerId;
			fragment.Tag = tag ?? fragment.Tag;
			fragment.FragmentManager = this;
			fragment.ParentFragment = m_parent;
			fragment.Activity = Host;
			fragment.IsRemoving = false;
			lock (m_fragments)
				m_fragments.Add(fragment);
			fragment.IsAdded = true;
			fragment.OnAttach(Host);
			// Both overloads are called here; in the support library only onAttach(Context) is
			// called, and its base version calls onAttach(Activity).
			fragment.OnAttach((Context)Host);
			fragment.OnCreate(null);
			var container = containerId == 0 ? null : FindContainer(containerId);
			fragment.IsViewDestroyed = false;
			var view = fragment.OnCreateView(LayoutInflater.From(Host), container, null);
			fragment.View = view;
			if (view != null)
			{
				if (container != null)
					container.AddView(view);
				fragment.OnViewCreated(view, null);
			}
			(fragment as DialogFragment)?.CreateDialog();
			fragment.OnActivityCreated(null);
			// The children committed while the fragment made its view are created with it; as on
			// Android they start after it (its OnStart may set them up) and resume after it.
			fragment.ChildrenOrNull?.ExecutePendingTransactions();
			if (m_started)
				StartFragment(fragment);
			if (m_resumed)
				ResumeFragment(fragment);
			if (fragment.HasOptionsMenu)
				Host?.InvalidateOptionsMenu();
		}

		bool m_started, m_resumed;

		void StartFragment(Fragment fragment)
		{
			fragment.IsStarted = true;
			fragment.OnStart();
			(fragment as DialogFragment)?.ShowDialog();
			fragment.ChildrenOrNull?.DispatchStart();
		}

		void ResumeFragment(Fragment fragment)
		{
			fragment.IsResumed = true;
			fragment.OnResume();
			fragment.ChildrenOrNull?.DispatchResume();
		}

		/// <summary>The host started: pending transactions run and the fragments start.</summary>
		internal void DispatchStart()
		{
			m_started = true;
			ExecutePendingTransactions();
			foreach (var f in Fragments.Where(f => !f.IsStarted))
				StartFragment(f);
		}

		/// <summary>The host resumed: the fragments resume.</summary>
		internal void DispatchResume()
		{
			m_started = m_resumed = true;
			ExecutePendingTransactions();
			foreach (var f in Fragments.Where(f => !f.IsStarted))
				StartFragment(f);
			foreach (var f in Fragments.Where(f => !f.IsResumed))
				ResumeFragment(f);
		}

		internal void Remove(Fragment fragment)
		{
			lock (m_fragments)
				if (!m_fragments.Remove(fragment))
					return;
			fragment.IsRemoving = true;
			var hadOptionsMenu = fragment.HasOptionsMenu;
			Teardown(fragment);
			if (hadOptionsMenu)
				Host?.InvalidateOptionsMenu();
		}

		// As on Android: the children's views go first, then the fragment's own view (its children are still
		// found by FindFragmentById/Tag in its OnDestroyView), then the children, then the fragment itself.
		static void Teardown(Fragment fragment)
		{
			DestroyView(fragment);
			fragment.ChildrenOrNull?.DestroyAll();
			fragment.OnDestroy();
			fragment.IsAdded = false;
			fragment.OnDetach();
		}

		static void DestroyView(Fragment fragment)
		{
			if (fragment.IsViewDestroyed)
				return;
			fragment.ChildrenOrNull?.DestroyViews();
			if (fragment.IsResumed)
			{
				fragment.IsResumed = false;
				fragment.OnPause();
			}
			if (fragment.IsStarted)
				fragment.OnStop();
			fragment.IsStarted = false;
			var view = fragment.View;
			(fragment as DialogFragment)?.Dialog?.Dismiss();
			fragment.IsViewDestroyed = true;
			fragment.OnDestroyView();
			view?.Parent?.RemoveView(view);
			fragment.View = null;
		}

		internal void DestroyViews()
		{
			List<Fragment> all;
			lock (m_fragments) all = m_fragments.ToList();
			foreach (var f in all.AsEnumerable().Reverse())
				DestroyView(f);
		}

		internal void SetHidden(Fragment fragment, bool hidden)
		{
			if (fragment.IsHidden == hidden)
				return;
			fragment.IsHidden = hidden;
			if (fragment.View != null)
				fragment.View.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
			fragment.OnHiddenChanged(hidden);
		}

		internal void ResumeAll() => DispatchResume();

		internal void PauseAll()
		{
			m_resumed = false;
			foreach (var f in Fragments.Where(f => f.IsResumed))
			{
				f.ChildrenOrNull?.PauseAll();
				f.IsResumed = false;
				f.OnPause();
			}
		}

		internal void DestroyAll()
		{
			List<Fragment> all;
			lock (m_fragments) { all = m_fragments.ToList(); }
			// As on Android, the fragments stay findable (FindFragmentById/Tag) while they are torn down.
			foreach (var f in all.AsEnumerable().Reverse())
				Teardown(f);
			lock (m_fragments) m_fragments.Clear();
		}

		internal void Run(List<Action> operations, List<Action> undo, bool addToBackStack)
		{
			foreach (var operation in operations)
				operation();
			if (addToBackStack)
				m_backStack.Push(undo);
		}
	}

	/// <summary>Operations run in order when the transaction is committed (on the UI thread).</summary>
	public class FragmentTransaction : Java.Lang.Object
	{
		readonly FragmentManager m_manager;
		readonly List<Action> m_operations = new List<Action>();
		readonly List<Action> m_undo = new List<Action>();
		bool m_addToBackStack;

		internal FragmentTransaction(FragmentManager manager) { m_manager = manager; }

		public FragmentTransaction Add(int containerViewId, Fragment fragment) => Add(containerViewId, fragment, null);
		public FragmentTransaction Add(Fragment fragment, string tag) => Add(0, fragment, tag);

		public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
		{
			m_operations.Add(() => m_manager.Add(fragment, containerViewId, tag));
			m_undo.Add(() => m_manager.Remove(fragment));
			return this;
		}

		public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment, null);

		public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
		{
			m_operations.Add(() =>
			{
				foreach (var old in m_manager.Fragments.Where(f => f.Id == containerViewId))
				{
					m_manager.Remove(old);
					m_undo.Insert(0, () => m_manager.Add(old, containerViewId, old.Tag));
				}
				m_manager.Add(fragment, containerViewId, tag);
			});
			m_undo.Add(() => m_manager.Remove(fragment));
			return this;
		}

		/// <summary>
		/// No undo is recorded here, so popping the back stack leaves the fragment removed; Android
		/// re-adds it.
		/// </summary>
		public FragmentTransaction Remove(Fragment fragment) { m_operations.Add(() => m_manager.Remove(fragment)); return this; }
		public FragmentTransaction Hide(Fragment fragment) { m_operations.Add(() => m_manager.SetHidden(fragment, true)); m_undo.Add(() => m_manager.SetHidden(fragment, false)); return this; }
		public FragmentTransaction Show(Fragment fragment) { m_operations.Add(() => m_manager.SetHidden(fragment, false)); m_undo.Add(() => m_manager.SetHidden(fragment, true)); return this; }
		/// <summary>
		/// Here the fragment is removed and destroyed; the support library keeps a detached
		/// fragment in the manager and destroys only its view.
		/// </summary>
		public FragmentTransaction Detach(Fragment fragment) => Remove(fragment);
		/// <summary>
		/// Does nothing here; the support library recreates the view of a detached fragment.
		/// </summary>
		public FragmentTransaction Attach(Fragment fragment) => this;
		public FragmentTransaction AddToBackStack(string name) { m_addToBackStack = true; return this; }
		public FragmentTransaction SetTransition(int transit) => this;
		public FragmentTransaction SetCustomAnimations(int enter, int exit) => this;
		public FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit) => this;

		public int Commit()
		{
			// Pending until ExecutePendingTransactions (activity start) or the UI thread's next turn.
			Action run = () => m_manager.Run(m_operations, m_undo, m_addToBackStack);
			m_manager.Enqueue(run);
			new Handler(Looper.MainLooper).Post(() => { if (m_manager.TryDequeue(run)) run(); });
			// Always 0 here; the support library returns the back stack entry id, or a negative
			// number when the transaction is not on the back stack.
			return 0;
		}

		public int CommitAllowingStateLoss() => Commit();

		/// <summary>
		/// The back stack flag is honoured here; the support library throws IllegalStateException
		/// when commitNow follows addToBackStack.
		/// </summary>
		public void CommitNow() => m_manager.Run(m_operations, m_undo, m_addToBackStack);
	}

	/// <summary>The drawer's hamburger toggle: keeps the drawer and the action bar's home button in step.</summary>
	public class ActionBarDrawerToggle : Java.Lang.Object, Android.Support.V4.Widget.DrawerLayout.IDrawerListener
	{
		readonly Android.App.Activity m_activity;
		readonly Android.Support.V4.Widget.DrawerLayout m_drawer;

		public ActionBarDrawerToggle(Android.App.Activity activity, Android.Support.V4.Widget.DrawerLayout drawerLayout, int drawerImageRes, int openDrawerContentDescRes, int closeDrawerContentDescRes)
		{
			m_activity = activity;
			m_drawer = drawerLayout;
		}

		public bool DrawerIndicatorEnabled { get; set; } = true;

		public void SyncState() { }
		public void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }

		/// <summary>The home button toggles the drawer.</summary>
		public bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item != null && item.ItemId == Android.Resource.Id.Home && DrawerIndicatorEnabled)
			{
				if (m_drawer.IsDrawerOpen((int)GravityFlags.Start))
					m_drawer.CloseDrawer((int)GravityFlags.Start);
				else
					m_drawer.OpenDrawer((int)GravityFlags.Start);
				return true;
			}
			return false;
		}

		public virtual void OnDrawerClosed(View drawerView) { }
		public virtual void OnDrawerOpened(View drawerView) { }
		public virtual void OnDrawerSlide(View drawerView, float slideOffset) { }
		public virtual void OnDrawerStateChanged(int newState) { }
	}
}

namespace Android.Support.V4.Widget
{
	using View = Android.Views.View;

	/// <summary>A layout whose second child is the drawer; open/closed is a flag and the listeners hear of changes.</summary>
	public class DrawerLayout : ViewGroup
	{
		public const int LockModeUnlocked = 0;
		public const int LockModeLockedClosed = 1;
		public const int LockModeLockedOpen = 2;

		readonly List<IDrawerListener> m_listeners = new List<IDrawerListener>();
		bool m_open;

		public DrawerLayout(Context context) : base(context) { }
		public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public int DrawerLockMode { get; private set; }

		public event EventHandler<DrawerOpenedEventArgs> DrawerOpened;
		public event EventHandler<DrawerClosedEventArgs> DrawerClosed;
		public event EventHandler<DrawerSlideEventArgs> DrawerSlide;
		/// <summary>
		/// Never raised here, and no listener's OnDrawerStateChanged runs; Android reports dragging
		/// and settling states through them.
		/// </summary>
		public event EventHandler<DrawerStateChangedEventArgs> DrawerStateChanged;

		View Drawer => ChildCount > 1 ? GetChildAt(1) : null;

		/// <summary>As on Android, the layout makes a closed drawer invisible.</summary>
		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			base.OnLayout(changed, l, t, r, b);
			if (Drawer != null)
				Drawer.Visibility = m_open ? ViewStates.Visible : ViewStates.Invisible;
		}

		public void SetDrawerListener(IDrawerListener listener) { m_listeners.Clear(); if (listener != null) m_listeners.Add(listener); }
		public void AddDrawerListener(IDrawerListener listener) => m_listeners.Add(listener);
		public void RemoveDrawerListener(IDrawerListener listener) => m_listeners.Remove(listener);
		/// <summary>
		/// Locking open does not open the drawer here; on Android it opens it.
		/// </summary>
		public void SetDrawerLockMode(int lockMode) { DrawerLockMode = lockMode; if (lockMode == LockModeLockedClosed && m_open) CloseDrawers(); }
		public void SetDrawerShadow(int resId, int gravity) { }
		public void SetScrimColor(Android.Graphics.Color color) { }

		/// <summary>
		/// One drawer only: the view or gravity is ignored, so every query gives the same flag.
		/// </summary>
		public bool IsDrawerOpen(View drawer) => m_open;
		public bool IsDrawerOpen(int gravity) => m_open;
		public bool IsDrawerVisible(View drawer) => m_open;

		public void OpenDrawer(View drawer) => SetOpen(true);
		public void OpenDrawer(int gravity) => SetOpen(true);
		public void CloseDrawer(View drawer) => SetOpen(false);
		public void CloseDrawer(int gravity) => SetOpen(false);
		public void CloseDrawers() => SetOpen(false);

		void SetOpen(bool open)
		{
			// A drawer locked closed cannot be opened here even by code; on Android the lock only
			// stops the user, and the app may still open it.
			if (m_open == open || (open && DrawerLockMode == LockModeLockedClosed))
				return;
			m_open = open;
			var drawer = Drawer;
			if (drawer != null)
				drawer.Visibility = open ? ViewStates.Visible : ViewStates.Invisible;
			foreach (var l in m_listeners.ToArray())
			{
				l.OnDrawerSlide(drawer, open ? 1f : 0f);
				if (open) l.OnDrawerOpened(drawer); else l.OnDrawerClosed(drawer);
			}
			DrawerSlide?.Invoke(this, new DrawerSlideEventArgs(drawer, open ? 1f : 0f));
			if (open)
				DrawerOpened?.Invoke(this, new DrawerOpenedEventArgs(drawer));
			else
				DrawerClosed?.Invoke(this, new DrawerClosedEventArgs(drawer));
		}

		public interface IDrawerListener : IJavaObject
		{
			void OnDrawerClosed(View drawerView);
			void OnDrawerOpened(View drawerView);
			void OnDrawerSlide(View drawerView, float slideOffset);
			void OnDrawerStateChanged(int newState);
		}

		public class DrawerOpenedEventArgs : EventArgs { public DrawerOpenedEventArgs(View drawerView) { DrawerView = drawerView; } public View DrawerView { get; } }
		public class DrawerClosedEventArgs : EventArgs { public DrawerClosedEventArgs(View drawerView) { DrawerView = drawerView; } public View DrawerView { get; } }
		public class DrawerSlideEventArgs : EventArgs { public DrawerSlideEventArgs(View drawerView, float slideOffset) { DrawerView = drawerView; SlideOffset = slideOffset; } public View DrawerView { get; } public float SlideOffset { get; } }
		public class DrawerStateChangedEventArgs : EventArgs { public DrawerStateChangedEventArgs(int newState) { NewState = newState; } public int NewState { get; } }
	}

	/// <summary>Two panes: the first slides over the second; open/closed is a flag and the listener hears of changes.</summary>
	public class SlidingPaneLayout : ViewGroup
	{
		IPanelSlideListener m_listener;

		public SlidingPaneLayout(Context context) : base(context) { }
		public SlidingPaneLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public SlidingPaneLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs) { }
		protected SlidingPaneLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public bool IsOpen { get; private set; } = true;
		public bool IsSlideable { get; set; } = true;
		public int SliderFadeColor { get; set; }
		public int CoveredFadeColor { get; set; }
		public int ParallaxDistance { get; set; }

		public event EventHandler<PanelOpenedEventArgs> PanelOpened;
		public event EventHandler<PanelClosedEventArgs> PanelClosed;
		public event EventHandler<PanelSlideEventArgs> PanelSlide;

		public void SetPanelSlideListener(IPanelSlideListener listener) => m_listener = listener;

		public bool OpenPane() => SetOpen(true);
		public bool ClosePane() => SetOpen(false);

		bool SetOpen(bool open)
		{
			if (!IsSlideable && !open)
				return false;
			if (IsOpen == open)
				return true;
			IsOpen = open;
			var pane = ChildCount > 0 ? GetChildAt(0) : null;
			m_listener?.OnPanelSlide(pane, open ? 1f : 0f);
			PanelSlide?.Invoke(this, new PanelSlideEventArgs(pane, open ? 1f : 0f));
			if (open) { m_listener?.OnPanelOpened(pane); PanelOpened?.Invoke(this, new PanelOpenedEventArgs(pane)); }
			else { m_listener?.OnPanelClosed(pane); PanelClosed?.Invoke(this, new PanelClosedEventArgs(pane)); }
			return true;
		}

		public interface IPanelSlideListener : IJavaObject
		{
			void OnPanelClosed(View panel);
			void OnPanelOpened(View panel);
			void OnPanelSlide(View panel, float slideOffset);
		}

		public class PanelOpenedEventArgs : EventArgs { public PanelOpenedEventArgs(View panel) { Panel = panel; } public View Panel { get; } }
		public class PanelClosedEventArgs : EventArgs { public PanelClosedEventArgs(View panel) { Panel = panel; } public View Panel { get; } }
		public class PanelSlideEventArgs : EventArgs { public PanelSlideEventArgs(View panel, float slideOffset) { Panel = panel; SlideOffset = slideOffset; } public View Panel { get; } public float SlideOffset { get; } }
	}

	public class SwipeRefreshLayout : ViewGroup
	{
		public SwipeRefreshLayout(Context context) : base(context) { }
		public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public bool Refreshing { get; set; }
		public event EventHandler Refresh;
		public void SetColorSchemeResources(params int[] colorResIds) { }
		public void SetColorScheme(params int[] colorResIds) { }
		public void SetColorSchemeColors(params int[] colors) { }

		/// <summary>The user pulls down: refreshing starts and the listeners run.</summary>
		public void PullToRefresh()
		{
			Refreshing = true;
			Refresh?.Invoke(this, EventArgs.Empty);
		}
	}
}

namespace Android.Support.V4.View
{
	using View = Android.Views.View;

	public static class MotionEventCompat
	{
		public static int GetActionMasked(MotionEvent e) => (int)e.ActionMasked;
		public static int GetActionIndex(MotionEvent e) => e.ActionIndex;
		public static int GetPointerId(MotionEvent e, int pointerIndex) => e.GetPointerId(pointerIndex);
		public static int FindPointerIndex(MotionEvent e, int pointerId) => e.FindPointerIndex(pointerId);
		public static float GetX(MotionEvent e, int pointerIndex) => e.GetX(pointerIndex);
		public static float GetY(MotionEvent e, int pointerIndex) => e.GetY(pointerIndex);
		public static int GetPointerCount(MotionEvent e) => e.PointerCount;
	}

	public static class MenuItemCompat
	{
		public const int ShowAsActionNever = 0;
		public const int ShowAsActionIfRoom = 1;
		public const int ShowAsActionAlways = 2;
		public static void SetShowAsAction(IMenuItem item, int actionEnum) => item.SetShowAsAction((ShowAsAction)actionEnum);
		public static View GetActionView(IMenuItem item) => item.ActionView;
		public static IMenuItem SetActionView(IMenuItem item, View view) => item.SetActionView(view);
	}

	public static class ViewCompat
	{
		public static void PostInvalidateOnAnimation(Android.Views.View view) => view.PostInvalidate();
		public static void PostOnAnimation(Android.Views.View view, Java.Lang.IRunnable action) => view.Post(action.Run);
	}
}

namespace Android.Support.V4.Content
{
	public static class ContextCompat
	{
		public static Android.Graphics.Drawables.Drawable GetDrawable(Context context, int id) => context.Resources.GetDrawable(id);
		public static Android.Graphics.Color GetColor(Context context, int id) => context.Resources.GetColor(id);
		public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission) => context.CheckCallingOrSelfPermission(permission);
	}
}

namespace Android.Support.V4.App
{
	/// <summary>Every permission is granted (see Activity.RequestPermissions).</summary>
	public static class ActivityCompat
	{
		public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode) => activity.RequestPermissions(permissions, requestCode);

		public interface IOnRequestPermissionsResultCallback : IJavaObject
		{
			void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults);
		}
	}

	public class NotificationManagerCompat : Java.Lang.Object
	{
		readonly Android.App.NotificationManager m_manager;

		NotificationManagerCompat(Android.App.NotificationManager manager) { m_manager = manager; }

		public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat((Android.App.NotificationManager)context.GetSystemService(Context.NotificationService));

		public bool AreNotificationsEnabled() => m_manager.AreNotificationsEnabled();
	}

	/// <summary>Work enqueued for the service runs on a worker thread, one intent at a time per service class.</summary>
	public abstract class JobIntentService : Android.App.Service
	{
		static readonly Dictionary<Type, System.Threading.SemaphoreSlim> s_queues = new Dictionary<Type, System.Threading.SemaphoreSlim>();

		protected abstract void OnHandleWork(Intent intent);

		public static void EnqueueWork(Context context, Java.Lang.Class cls, int jobId, Intent work)
		{
			System.Threading.SemaphoreSlim queue;
			lock (s_queues)
			{
				if (!s_queues.TryGetValue(cls.Type, out queue))
					s_queues[cls.Type] = queue = new System.Threading.SemaphoreSlim(1, 1);
			}
			Run<JobIntentService>(cls.Type, service =>
			{
				queue.Wait();
				try { service.OnHandleWork(work); }
				finally { queue.Release(); }
			});
		}
	}
}

namespace Android.Support.V4.Content
{
	/// <summary>Shares the app's files with other apps through content:// URIs of the provider's authority.</summary>
	public class FileProvider : Java.Lang.Object
	{
		/// <summary>
		/// Only the file name goes into the path here, and any file is accepted; the support
		/// library maps the file's folder to a root named in the provider's paths and throws for a
		/// file outside them.
		/// </summary>
		public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) => Android.Net.Uri.Parse("content://" + authority + "/" + System.Uri.EscapeDataString(file.Name));
	}
}
