/*
 * Hosts two child browser fragments, an entity browser and a saved layouts browser, in fixed
 * containers of one layout, and keeps exactly one of them shown while two switcher buttons toggle
 * between them. OnCreateView inflates the layout and, on first creation only, adds both children
 * in a single transaction. OnActivityCreated then wires the buttons, creates the two view models
 * and restores the active browser and the browsing root from the bundle. Initialize must come
 * after OnActivityCreated, because it throws while the view models are null. OnSaveInstanceState
 * writes the same three keys that OnActivityCreated reads back. Refresh and back or root
 * navigation reach the entity browser only while it is the shown one.
 */
using System;
using System.IO;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Extensions;
using Lantedor.ScMobile.Android.Core.Controls.SavedLayoutsBrowser;
using Lantedor.ScMobile.Core.Entities;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using FragmentManager = Android.Support.V4.App.FragmentManager;
using FragmentTransaction = Android.Support.V4.App.FragmentTransaction;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Views.InputMethods;
using Android.Runtime;
using Android.Content;

namespace Lantedor.ScMobile.Android.Core.Activities.LogicalView
{
    /// <summary>
    /// Encapsulate the generic behavior around Entity or SavedLayouts browser inside a single fragment
    /// </summary>
    public class EntityAndSavedLayoutsBrowserFragment : Fragment, IEntityBrowser
    {
        /// <summary>
        /// Container view ids. The child fragments are added into these and later looked up by them
        /// through ChildFragmentManager.
        /// </summary>
        private readonly int EntityBrowserFragmentResource = Resource.Id.EntityBrowserFragmentContainer;
        private readonly int SavedLayoutsBrowserFragmentResource = Resource.Id.SavedLayoutsBrowserFragmentContainer;

        /// <summary>
        /// Bundle key written by OnSaveInstanceState and read by OnActivityCreated. The three keys
        /// must stay distinct and stable, or restored state is silently not found.
        /// </summary>
        private static readonly string CurrentFragment_StateData_Bundle_Key =
            $"Lantedor.ScMobile.Android.Phone.{nameof(EntityAndSavedLayoutsBrowserFragment)}.CurrentFragment.State";

        private static readonly string EntityBrowser_StateData_Bundle_Key =
            $"Lantedor.ScMobile.Android.Phone.{nameof(EntityAndSavedLayoutsBrowserFragment)}.{nameof(EntityBrowser)}.State";

        private static readonly string RootEntity_StateData_Bundle_key =
            $"Lantedor.ScMobile.Android.Phone.{nameof(EntityAndSavedLayoutsBrowserFragment)}.{nameof(EntityBrowser)}.RootEntity";

        /// <summary>
        /// Page size handed to EntityBrowserViewModel when it is created.
        /// </summary>
        private const int PageSize = 50;

        protected bool m_disposed;

        /// <summary>
        /// Currently displayed browser fragment.
        /// </summary>
        private BrowserFragmentIdentifier m_currentFragment;

        /// <summary>
        /// Entity the user is currently browsing into - and whose child entities are listed as the browser's items.
        /// </summary>
        private IEntity m_currentRootEntity;

        /// <summary>
        /// Switcher buttons are looked up and subscribed in OnActivityCreated, and unsubscribed and
        /// cleared in OnDestroyView and Dispose.
        /// </summary>
        private LinearLayout m_entityBrowserButton;

        /// <summary>
        /// Set directly when OnCreateView adds a new child, or found later by the lazy property.
        /// OnDestroyView clears it so the next access looks the child up again.
        /// </summary>
        private EntityBrowserFragment m_lazyEntityBrowserFragment;

        private SavedLayoutsBrowserFragment m_lazySavedLayoutsBrowserFragment;

        private View m_rootView;

        private LinearLayout m_savedLayoutsBrowserButton;

        /// <summary>
        /// Created at most once per fragment instance in OnActivityCreated. If the view is
        /// recreated while the instance lives on, the existing model is kept.
        /// </summary>
        private EntityBrowserViewModel m_viewModelEntityBrowser;

        private SavedLayoutsBrowserViewModel m_viewModelSavedLayoutsBrowser;

        /// <summary>
        /// Get the currently displayed fragment
        /// </summary>
        public BrowserFragmentIdentifier CurrentFragment
        {
            get { return m_currentFragment; }
        }

        private EntityBrowserFragment EntityBrowser
        {
            get
            {
                // After a state restore, ChildFragmentManager recreates the child itself, so the
                // field is null and the child is found by container id. The "as" cast yields null
                // if the child is missing or of another type.
                if (m_lazyEntityBrowserFragment == null)
                {
                    m_lazyEntityBrowserFragment = ChildFragmentManager.FindFragmentById(EntityBrowserFragmentResource) as EntityBrowserFragment;
                }
                return m_lazyEntityBrowserFragment;
            }
        }

        private SavedLayoutsBrowserFragment SavedLayoutsBrowser
        {
            get
            {
                if (m_lazySavedLayoutsBrowserFragment == null)
                {
                    m_lazySavedLayoutsBrowserFragment = ChildFragmentManager.FindFragmentById(SavedLayoutsBrowserFragmentResource) as SavedLayoutsBrowserFragment;
                }
                return m_lazySavedLayoutsBrowserFragment;
            }
        }

        /// <summary>
        /// Event posted whenever the list browsing fragment is switched
        /// </summary>
        public event EventHandler<BrowserFragmentIdentifier> BrowserFragmentChanged;
        
        /// <summary>
        /// Event posted whenever the user starts a search query in the entity browser
        /// </summary>
        public event EventHandler EntityBrowserSearchActivated
        {
            // Subscription is forwarded straight to the child fragment, so the child must already
            // exist (after OnCreateView) when a handler is added or removed.
            add { EntityBrowser.SearchActivated += value; }
            remove { EntityBrowser.SearchActivated -= value; }
        }

        /// <summary>
        /// Event posted whenever the entity browser starts navigating into a new entity
        /// </summary>
        public event EntityBrowserFragment.NavigationStartedDelegate EntityNavigationStarted;

        protected override void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Local copy used for the null check, unsubscribe and dispose, then the field
                    // is cleared.
                    var entityBrowserButton = m_entityBrowserButton;
                    if (entityBrowserButton != null)
                    {
                        entityBrowserButton.Click -= OnSwitchToEntityBrowser;
                        entityBrowserButton.Dispose();
                    }

                    m_entityBrowserButton = null;

                    var savedLayoutsBrowserButton = m_savedLayoutsBrowserButton;
                    if (savedLayoutsBrowserButton != null)
                    {
                        savedLayoutsBrowserButton.Click -= OnSwitchToSavedLayoutsBrowser;
                        savedLayoutsBrowserButton.Dispose();
                    }

                    m_savedLayoutsBrowserButton = null;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Depends on m_rootView having been set by OnCreateView, since both buttons are looked up
        /// inside it.
        /// </summary>
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            string stringSerializedEntityBrowserstate = null;
            string stringSerializedFragmentState = null;
            string stringSerializedBrowserRootEntity = null;

            if (savedInstanceState != null)
            {
                stringSerializedEntityBrowserstate = savedInstanceState.GetString(EntityBrowser_StateData_Bundle_Key);
                stringSerializedFragmentState = savedInstanceState.GetString(CurrentFragment_StateData_Bundle_Key);
                stringSerializedBrowserRootEntity = savedInstanceState.GetString(RootEntity_StateData_Bundle_key);                
            }

            // Subscribed only when the field is null. OnDestroyView nulls it, so a recreated view
            // is wired once again without double subscription.
            if (m_entityBrowserButton == null)
            {
                m_entityBrowserButton = m_rootView.FindViewById<LinearLayout>(Resource.Id.EntityBrowserButton);
                m_entityBrowserButton.Click += OnSwitchToEntityBrowser;
            }

            if (m_savedLayoutsBrowserButton == null)
            {
                m_savedLayoutsBrowserButton = m_rootView.FindViewById<LinearLayout>(Resource.Id.SavedLayoutsBrowserButton);
                m_savedLayoutsBrowserButton.Click += OnSwitchToSavedLayoutsBrowser;
            }
            
            if (m_viewModelEntityBrowser == null)
            {
                // Serialized entity browser state only takes effect here, at creation. An existing
                // view model ignores later saved state.
                m_viewModelEntityBrowser = new EntityBrowserViewModel(PageSize, stringSerializedEntityBrowserstate);
            }

            if (m_viewModelSavedLayoutsBrowser == null)
            {
                m_viewModelSavedLayoutsBrowser = new SavedLayoutsBrowserViewModel();
            }

            // No saved choice means the entity browser is shown. force makes both the hide and the
            // show happen whatever the children's current visibility flags say.
            if (string.IsNullOrEmpty(stringSerializedFragmentState))
            {
                SetActiveBrowserFragment(BrowserFragmentIdentifier.Entities, true);
            }
            else
            {
                var serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(BrowserFragmentIdentifier));
                
                // Reverses OnSaveInstanceState: the string is the XML document written by
                // DataContractSerializer for the enum, so its root element is fed back to the same
                // serializer.
                var savedBrowserFragment = (BrowserFragmentIdentifier) serializer.DeserializeFromXElement(System.Xml.Linq.XDocument.Parse(stringSerializedFragmentState).Root);
                SetActiveBrowserFragment(savedBrowserFragment, true);
            }

            // restore the root of the browser navigation tree when it was saved
            if (!string.IsNullOrEmpty(stringSerializedBrowserRootEntity))
            {
                // Restores the navigation root, which IsNavigationLevelAtRoot and
                // GetCurrentEntityTitle read. Without a saved entity the field stays null and the
                // browser counts as at root.
                m_currentRootEntity = EntityModelSerializationHelper.XmlDeserialize(stringSerializedBrowserRootEntity);
            }
        }
        

        /// <summary>
        /// Order matters: NavigationStarted is unhooked from the cached entity browser before that
        /// cache is cleared. The saved layouts child and the root view are disposed; the entity
        /// browser reference is only dropped.
        /// </summary>
        public override void OnDestroyView()
        {
            if (m_lazyEntityBrowserFragment != null)
            {
                m_lazyEntityBrowserFragment.NavigationStarted -= OnEntityNavigationStarted;
            }

            if (m_entityBrowserButton != null)
            {
                m_entityBrowserButton.Click -= OnSwitchToEntityBrowser;
                m_entityBrowserButton = null;
            }

            if (m_savedLayoutsBrowserButton != null)
            {
                m_savedLayoutsBrowserButton.Click -= OnSwitchToSavedLayoutsBrowser;
                m_savedLayoutsBrowserButton = null;
            }

            if (m_lazySavedLayoutsBrowserFragment != null)
            {
                m_lazySavedLayoutsBrowserFragment.Dispose();
                m_lazySavedLayoutsBrowserFragment = null;
            }

            if (m_rootView != null)
            {
                m_rootView.Dispose();
                m_rootView = null;
            }
         
            m_lazyEntityBrowserFragment = null;
            m_lazySavedLayoutsBrowserFragment = null;
            base.OnDestroyView();
        }

        /// <summary>
        /// Tracks the entity the browser entered before forwarding to subscribers, so a handler
        /// reading GetCurrentEntityTitle sees the new root.
        /// </summary>
        public void OnEntityNavigationStarted(IEntity entity)
        {
            m_currentRootEntity = entity;
            EntityNavigationStarted?.Invoke(entity);
        }

        public override void OnSaveInstanceState(Bundle outState)
        {            
            // Active browser
            var serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(BrowserFragmentIdentifier));
            var sb = new System.Text.StringBuilder();
            using (var xmlWriter = System.Xml.XmlWriter.Create(sb))
            {
                serializer.WriteObject(xmlWriter, m_currentFragment);
            }

            outState.PutString(CurrentFragment_StateData_Bundle_Key, sb.ToString());

            // Current Root of browser navigation tree
            if (m_currentRootEntity != null)
            {
                var stringSerializeEntity = EntityModelSerializationHelper.XmlSerialize(m_currentRootEntity);
                outState.PutString(RootEntity_StateData_Bundle_key, stringSerializeEntity);
            }

            // Entity Browser state
            var stringSerializedEntityBrowserstate = m_viewModelEntityBrowser.GetStateData();
            if (!string.IsNullOrEmpty(stringSerializedEntityBrowserstate))
            {
                outState.PutString(EntityBrowser_StateData_Bundle_Key, stringSerializedEntityBrowserstate);
            }

            base.OnSaveInstanceState(outState);
        }

        public override void OnStart()
        {
            Logger.TraceInformation("EntityAndSavedLayoutsBrowserFragment - OnStart");
            base.OnStart();
        }

        public void OnSwitchToEntityBrowser(object sender, EventArgs eventArgs)
        {
            // on double-click, prevent double switching
            if( m_currentFragment == BrowserFragmentIdentifier.Entities )
            {
                return;
            }

            SetActiveBrowserFragment(BrowserFragmentIdentifier.Entities);
        }

        public void OnSwitchToSavedLayoutsBrowser(object sender, EventArgs eventArgs)
        {
            // Same guard as OnSwitchToEntityBrowser, for the saved layouts browser.
            if (m_currentFragment == BrowserFragmentIdentifier.SavedLayouts)
            {
                return;
            }

            SetActiveBrowserFragment(BrowserFragmentIdentifier.SavedLayouts);
        }

        public string GetCurrentEntityTitle()
        {
            var entity = m_currentRootEntity;

            // At the root level there is no entity, so callers should check
            // IsNavigationLevelAtRoot first. Otherwise the title comes from GetTruncatedTitle with
            // 25 as the limit.
            if (entity == null)
            {
                throw new InvalidOperationException("Current root entity is unexpectedly null");
            }

            return entity.GetTruncatedTitle(25);
        }

        public void Initialize(INavigationProvider navigationProvider, IEntitySelector entitySelector, ILayoutSelector layoutSelector)
        {
            // Both view models exist only after OnActivityCreated; calling earlier throws. The
            // view models get their selectors first, then each child is bound to its view model,
            // and the entity browser also gets an adapter built over the activity, that view model
            // and the child itself.
            if (m_viewModelSavedLayoutsBrowser == null)
            {
                throw new InvalidOperationException("The SavedLayoutsBrowser view model is null");
            }

            if (m_viewModelEntityBrowser == null)
            {
                throw new InvalidOperationException("The EntityBrowser view model is null");
            }

            m_viewModelEntityBrowser.Initialize(entitySelector);

            m_viewModelSavedLayoutsBrowser.Initialize(layoutSelector, navigationProvider);

            EntityBrowser.Initialize(m_viewModelEntityBrowser, new EntityBrowserAdapter(Activity, m_viewModelEntityBrowser, EntityBrowser));
            SavedLayoutsBrowser.Initialize(m_viewModelSavedLayoutsBrowser);
        }

        public bool IsNavigationLevelAtRoot()
        {
            // Null root means top level, both before any navigation and when none was restored.
            return (m_currentRootEntity == null);
        }

        /// <summary>
        /// Navigate back to the parent entity level in the list browser
        /// </summary>
        public void NavigateBack()
        {
            // Does nothing while the saved layouts browser is shown.
            if (m_currentFragment == BrowserFragmentIdentifier.Entities)
            {
                EntityBrowser.NavigateBack();
            }
        }

        /// <summary>
        /// Navigate back all the way up to the browser root level - the top-level of all system resources
        /// </summary>
        public void NavigateToRoot()
        {
            // Same guard as NavigateBack; root navigation applies to the entity browser only.
            if (m_currentFragment == BrowserFragmentIdentifier.Entities)
            {
                EntityBrowser.NavigateToRoot();
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (container == null)
            {
                // No container means no view is created. m_rootView then stays null.
                return null;
            }

            m_rootView = inflater.Inflate(Resource.Layout.entityandsavedlayoutsbrowser, container, false);

            // on first creation, add the two inner fragments; otherwise they are restored with the saved state
            if (savedInstanceState == null)
            {
                var transaction = ChildFragmentManager.BeginTransaction();
                m_lazyEntityBrowserFragment = new EntityBrowserFragment();
                transaction.Add(EntityBrowserFragmentResource, m_lazyEntityBrowserFragment);

                m_lazySavedLayoutsBrowserFragment = new SavedLayoutsBrowserFragment();
                transaction.Add(SavedLayoutsBrowserFragmentResource, m_lazySavedLayoutsBrowserFragment);

                transaction.Commit();
            }

            // Subscribed each time a view is created and matched by the unsubscribe in
            // OnDestroyView. On a fresh start this uses the field set just above, not a lookup.
            EntityBrowser.NavigationStarted += OnEntityNavigationStarted;
            
            return m_rootView;
        }

        public void Refresh()
        {
            // Refresh is forwarded only while entities are shown.
            if (m_currentFragment == BrowserFragmentIdentifier.Entities)
            {
                EntityBrowser.Refresh();
            }
        }

        /// <summary>
        /// Change the currently displayed fragment
        /// </summary>
        /// <param name="identifier">ID of the new fragment to display</param>
        /// <param name="force">Force a refresh of the UI</param>
        private void SetActiveBrowserFragment(BrowserFragmentIdentifier identifier, bool force = false)
        {
            // Computed before the assignment, so the event fires only on a real change and force
            // plays no part in it. Example: current SavedLayouts, identifier Entities:
            // changeFragment is true, saved layouts is hidden, entities is shown, the button
            // styles swap and BrowserFragmentChanged is raised.
            var changeFragment = m_currentFragment != identifier;

            m_currentFragment = identifier;

            switch (identifier)
            {
                case BrowserFragmentIdentifier.Entities:
                    SwapFragmentsVisibility(SavedLayoutsBrowser, EntityBrowser, force);
                    SetSwitcherButtonUnselected(m_savedLayoutsBrowserButton);
                    SetSwitcherButtonSelected(m_entityBrowserButton);
                    break;
                case BrowserFragmentIdentifier.SavedLayouts:
                    SwapFragmentsVisibility(EntityBrowser, SavedLayoutsBrowser, force);
                    SetSwitcherButtonUnselected(m_entityBrowserButton);
                    SetSwitcherButtonSelected(m_savedLayoutsBrowserButton);
                    break;
                default:
                    // Values other than the two browsers throw.
                    throw new ArgumentOutOfRangeException(nameof(identifier), identifier, null);
            }

            if (changeFragment)
            {
                BrowserFragmentChanged?.Invoke(this, identifier);
            }
        }

        private void SetSwitcherButtonSelected(View button)
        {
            // Selected style: top border background, with text and icon tinted blue-green. The
            // child views are found by the tags "text" and "icon"; a missing one is skipped
            // through ?.
            button.SetBackgroundDrawable(Resources.GetDrawable(Resource.Drawable.top_border));

            (button.FindViewWithTag("text") as TextView)?.SetTextColor(Resources.GetColor(Resource.Color.lantedor_mobile_bluegreen_100Percent));

            (button.FindViewWithTag("icon") as ImageView)?.SetColorFilter(Resources.GetColor(Resource.Color.lantedor_mobile_bluegreen_100Percent), PorterDuff.Mode.SrcIn);

        }

        private void SetSwitcherButtonUnselected(View button)
        {
            // Unselected style: transparent background, with the text and icon tinted gray.
            button.SetBackgroundColor(Color.Transparent);

            (button.FindViewWithTag("text") as TextView)?.SetTextColor(Color.Gray); 

            (button.FindViewWithTag("icon") as ImageView)?.SetColorFilter(Color.Gray, PorterDuff.Mode.SrcIn);

        }

        private void SwapFragmentsVisibility(Fragment hide, Fragment show, bool force = false)
        {
            var transaction = ChildFragmentManager.BeginTransaction();

            // Without force, a fragment is hidden only if visible and shown only if hidden, so a
            // repeated call adds no operations. The transaction is committed even when it is
            // empty.
            if (force || hide.IsVisible)
            {
                transaction.Hide(hide);
            }

            if (force || show.IsHidden)
            {
                transaction.Show(show);
            }

            transaction.Commit();
        }
    }
}
