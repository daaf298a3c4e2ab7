/*
 * Shows and edits the notification schedules of a selected camera in a support-library Fragment,
 * backed by a NotificationsSettingsViewModel. OnCreateView must run before Initialize, because
 * Initialize looks up every child view under the stored root view, attaches click handlers,
 * subscribes to the view model's RequestsBus and sets up bindings. Camera events start background
 * loads whose results are posted back to the UI thread. Each result shows one of the loading,
 * error, empty, prompt or list layouts, with m_lastOperation deciding whether a result is still
 * shown and what a tap on the error layout retries. Schedule edits replace ScheduleModels with a
 * modified copy and set the dirty flag, which enables Save and Discard through bindings. OnStop
 * removes the subscriptions and click handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core.Common;
using System.Globalization;
using Lantedor.Sollarel.Android.Core.Dialogs;
using Lantedor.Sollarel.Mobile.Core.Common;
using Lantedor.Sollarel.Mobile.Core.Common.Notifications;
using Lantedor.Sollarel.Mobile.Core.RestCommands.Notifications;
using Lantedor.Sollarel.Android.Core.Notifications;
using Android.Content;
using Android.Support.V4.App;
using Fragment = Android.Support.V4.App.Fragment;

namespace Lantedor.Sollarel.Android.Core
{
    public class NotificationsLayoutFragment : Fragment
    {
        #region Constants

        /// <summary>
        /// Joins the error description and the suffix read into m_errorMessageEnd; description "X"
        /// and suffix "Y" give "X. Y.".
        /// </summary>
        private const string ErrorMessageFormat = "{0}. {1}.";

        #endregion

        #region Members

        /// <summary>
        /// Created once in the constructor so that the same handler instances are subscribed in
        /// Initialize; the tokens returned by Subscribe are what OnStop uses to remove them.
        /// </summary>
        private readonly MessageBusHandler<CameraSelectedEvent> m_handlerCameraSelected;
        private readonly MessageBusHandler<CameraUnselectedEvent> m_handlerCameraUnselectedEvent;
        private readonly MessageBusHandler<ScheduleSelectedEvent> m_handlerScheduleSelectedEvent;
        private readonly MessageBusHandler<ScheduleStateChangedEvent> m_handlerScheduleStateChangedEvent;

        /// <summary>
        /// Guards the visibility changes in HideAllLayouts and the Display methods. Those methods
        /// lock and then call HideAllLayouts, which locks again; a C# lock is re-entrant, so the
        /// nesting does not deadlock.
        /// </summary>
        private readonly object m_lock = new object();
        private ScheduleBrowserAdapter m_adapter;
        private ImageButton m_addButton;
        private ImageButton m_cancelLoadingButton;
        private Button m_discardButton;
        /// <summary>
        /// True once a camera has been selected. The next selection then cancels any in-flight
        /// request before loading, instead of loading directly.
        /// </summary>
        private bool m_isCameraSelected;

        private LinearLayout m_emptyListLayout;
        private TextView m_emptyListTextView;

        private LinearLayout m_errorLayout;
        private TextView m_errorTextView;
        /// <summary>
        /// Suffix appended to every error text, read from resources in Initialize.
        /// </summary>
        private string m_errorMessageEnd;

        private LinearLayout m_footerLayout;
        private LinearLayout m_headerLayout;
        /// <summary>
        /// Read once in Initialize; when false, the disabled message replaces the prompt both there
        /// and in ResetDefaultState.
        /// </summary>
        private bool m_isNotificationChannelEnabled;

        private LinearLayout m_listLayout;
        private LinearLayout m_loadingLayout;
        /// <summary>
        /// Records what the error layout's tap replays. None also tells
        /// LoadNotificationScheduleAsync and OnNotificationsSettingsViewModelChanged to leave the
        /// layouts alone after a cancel or unselect. The initializer matters because None is not
        /// the enum's default value.
        /// </summary>
        private RestCallType m_lastOperation = RestCallType.None;
        private string m_noSearchResults;
        private string m_notificationsDisabled;

        private LinearLayout m_notificationsettingslayout;
        private global::Android.Views.View m_rootView;

        private Button m_saveButton;

        private LinearLayout m_scheduleListLayout;

        private Switch m_switchAlwaysEnabledButton;
        /// <summary>
        /// Kept in a field because OnStop can only detach the exact delegate that was attached; a
        /// new lambda written there would not match it.
        /// </summary>
        private EventHandler<CompoundButton.CheckedChangeEventArgs> m_switchAlwaysEnabledCheckChangeHandler;

        private SubscriptionToken m_tokenCameraSelected;
        private SubscriptionToken m_tokenCameraUnselectedEvent;
        private SubscriptionToken m_tokenScheduleSelectedEvent;
        private SubscriptionToken m_tokenScheduleStateChangedEvent;

        private NotificationsSettingsViewModel m_viewModel;

        private LinearLayout m_warningLayout;
        #endregion

        #region Properties

        /// <summary>
        /// Resolved from the container on each access rather than cached.
        /// </summary>
        private ILogger Logger => DependencyResolver.Container.Resolve<ILogger>();

        /// <summary>
        /// Carries the Dependency attribute, but the constructor also resolves it directly from the
        /// container.
        /// </summary>
        [Dependency]
        private INotificationChannelManager m_notificationChannelManager { get; set; }


        #endregion

        /// <summary>
        /// Only resolves the channel manager and builds the four bus handlers; views, view model
        /// and subscriptions are set up later, in Initialize.
        /// </summary>
        public NotificationsLayoutFragment()
        {
            m_notificationChannelManager = DependencyResolver.Container.Resolve<INotificationChannelManager>();
            m_handlerCameraSelected = new MessageBusHandler<CameraSelectedEvent>(OnCameraSelected);
            m_handlerCameraUnselectedEvent = new MessageBusHandler<CameraUnselectedEvent>(OnCameraUnSelected);
            m_handlerScheduleSelectedEvent = new MessageBusHandler<ScheduleSelectedEvent>(OnScheduleSelected);
            m_handlerScheduleStateChangedEvent = new MessageBusHandler<ScheduleStateChangedEvent>(OnScheduleStateChangedEvent);
        }

        #region Fragment Overrides



        /// <summary>
        /// Disposes the view model and nulls the field. The binding guard in Initialize checks that
        /// field, so the bound action stops running once this has happened.
        /// </summary>
        public override void OnDestroy()
        {
            if (m_viewModel != null)
            {
                m_viewModel.Dispose();
                m_viewModel = null;
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Disposes the managed wrappers of every view looked up in OnCreateView and Initialize and
        /// clears the fields. The null checks allow this to run even when Initialize never did.
        /// </summary>
        public override void OnDestroyView()
        {
            if (m_notificationsettingslayout != null)
            {
                m_notificationsettingslayout.Dispose();
                m_notificationsettingslayout = null;
            }

            if (m_emptyListLayout != null)
            {
                m_emptyListLayout.Dispose();
                m_emptyListLayout = null;
            }

            if (m_emptyListTextView != null)
            {
                m_emptyListTextView.Dispose();
                m_emptyListTextView = null;
            }

            if (m_errorLayout != null)
            {
                m_errorLayout.Dispose();
                m_errorLayout = null;
            }

            if (m_errorTextView != null)
            {
                m_errorTextView.Dispose();
                m_errorTextView = null;
            }

            if (m_headerLayout != null)
            {
                m_headerLayout.Dispose();
                m_headerLayout = null;
            }

            if (m_loadingLayout != null)
            {
                m_loadingLayout.Dispose();
                m_loadingLayout = null;
            }

            if (m_scheduleListLayout != null)
            {
                m_scheduleListLayout.Dispose();
                m_scheduleListLayout = null;
            }

            if (m_warningLayout != null)
            {
                m_warningLayout.Dispose();
                m_warningLayout = null;
            }

            if (m_footerLayout != null)
            {
                m_footerLayout.Dispose();
                m_footerLayout = null;
            }

            if (m_listLayout != null)
            {
                m_listLayout.Dispose();
                m_listLayout = null;
            }

            if (m_rootView != null)
            {
                m_rootView.Dispose();
                m_rootView = null;
            }

            m_cancelLoadingButton?.Dispose();
            m_cancelLoadingButton = null;

            m_addButton?.Dispose();
            m_addButton = null;

            m_saveButton?.Dispose();
            m_saveButton = null;

            m_discardButton?.Dispose();
            m_discardButton = null;

            m_switchAlwaysEnabledButton?.Dispose();
            m_switchAlwaysEnabledButton = null;

            base.OnDestroyView();
        }

        /// <summary>
        /// Undoes what Initialize registered. The tokens and m_viewModel are used without null
        /// checks, so this relies on Initialize having run; the views are checked because they may
        /// not have been looked up.
        /// </summary>
        public override void OnStop()
        {
            m_viewModel.RequestsBus.Unsubscribe<CameraSelectedEvent>(m_tokenCameraSelected);
            m_tokenCameraSelected.Dispose();

            m_viewModel.RequestsBus.Unsubscribe<CameraUnselectedEvent>(m_tokenCameraUnselectedEvent);
            m_tokenCameraUnselectedEvent.Dispose();

            m_viewModel.RequestsBus.Unsubscribe<ScheduleSelectedEvent>(m_tokenScheduleSelectedEvent);
            m_tokenScheduleSelectedEvent.Dispose();

            m_viewModel.RequestsBus.Unsubscribe<ScheduleStateChangedEvent>(m_tokenScheduleStateChangedEvent);
            m_tokenScheduleStateChangedEvent.Dispose();

            if (m_cancelLoadingButton != null)
            {
                m_cancelLoadingButton.Click -= OnCancelLoadingClick;
            }

            if (m_saveButton != null)
            {
                m_saveButton.Click -= OnSaveButtonClick;
            }

            if (m_discardButton != null)
            {
                m_discardButton.Click -= OnDiscardButtonClick;
            }

            if (m_errorLayout != null)
            {
                m_errorLayout.Click -= OnRetryLastOperation;
            }

            if (m_addButton != null)
            {
                m_addButton.Click -= OnAddScheduleClick;
            }

            if (m_switchAlwaysEnabledButton != null)
            {
                m_switchAlwaysEnabledButton.CheckedChange -= m_switchAlwaysEnabledCheckChangeHandler;
            }

            base.OnStop();
        }

        #endregion

        /// <summary>
        /// Opens AddScheduleDialog as a child fragment. The callback appends the new schedule to a
        /// copy of ScheduleModels and assigns the copy back, so the property setter runs with a new
        /// list. It also marks the model dirty and turns off AlwaysEnabled, which unchecks the
        /// switch through its one-way binding. The isDeleted flag is ignored here.
        /// </summary>
        private void OnAddScheduleClick(object sender, EventArgs e)
        {
            FragmentTransaction ft = ChildFragmentManager.BeginTransaction();

            AddScheduleDialog dialog = new AddScheduleDialog();

            dialog.ScheduleCreatedUpdated += (newSchedule, isDeleted) =>
            {
                List<NotificationSchedule> schedules = m_viewModel.ScheduleModels.ToList();
                schedules.Add(newSchedule);
                m_viewModel.ScheduleModels = schedules;
                m_viewModel.IsInDirtyState = true;
                m_viewModel.AlwaysEnabled = false;
            };
            dialog.Show(ft, "Dialog Fragment");
        }

        /// <summary>
        /// On the first selection it shows the loading layout and loads directly. Otherwise a
        /// background task first awaits cancellation of any running request and then loads.
        /// StartNew with an async lambda is not awaited, so the handler returns immediately.
        /// </summary>
        private void OnCameraSelected(CameraSelectedEvent selectedEvent)
        {
            if (!m_isCameraSelected)
            {
                Activity.RunOnUiThread(() => { DisplayLoadingLayout(); });
                m_lastOperation = RestCallType.Load;
                StartLoadingSettings(selectedEvent.EntitySelectionProperty.Entity.Guid);
            }
            else
            {
                // When a call is already running, the loading layout is left as it is rather than
                // shown again.
                if (!m_viewModel.CallInProgress)
                {
                    Activity.RunOnUiThread(() => { DisplayLoadingLayout(); });
                }
                Task.Factory.StartNew(async () =>
                {
                    if (m_viewModel.CallInProgress)
                    {
                        await m_viewModel.CancelAsyncCurrentRequest();
                    }
                    // Set only after the cancellation has finished, so the new load's result is
                    // the one allowed to update the layouts.
                    m_lastOperation = RestCallType.Load;
                    StartLoadingSettings(selectedEvent.EntitySelectionProperty.Entity.Guid);
                });
            }

            // Set immediately, before the background load has finished.
            m_isCameraSelected = true;
        }

        /// <summary>
        /// Clears m_lastOperation first, so a load that completes after the cancel leaves the
        /// restored prompt untouched. Then it drops the view-model data and shows the prompt or the
        /// disabled message.
        /// </summary>
        private void OnCameraUnSelected(CameraUnselectedEvent selectedEvent)
        {
            m_lastOperation = RestCallType.None;

            if (m_viewModel.CallInProgress)
            {
                m_viewModel.CancelCurrentRequest();
            }
            ResetDefaultState();

            m_isCameraSelected = false;
        }

        /// <summary>
        /// Does the same as an unselect and also publishes CameraScheduleLoadCanceledEvent for the
        /// entity being loaded. m_isCameraSelected stays true, so the next selection takes the
        /// cancel-then-load path.
        /// </summary>
        private void OnCancelLoadingClick(object sender, EventArgs e)
        {
            m_lastOperation = RestCallType.None;

            if (m_viewModel.CallInProgress)
            {
                m_viewModel.CancelCurrentRequest();
            }
            ResetDefaultState();
            m_viewModel.RequestsBus.Publish(new CameraScheduleLoadCanceledEvent(this, m_viewModel.SearchedEntity));
        }

        /// <summary>
        /// Asks for confirmation; only Yes calls DiscardChanges, and No does nothing.
        /// </summary>
        private void OnDiscardButtonClick(object sender, EventArgs e)
        {
            MessageBox.Create(Context, Resource.String.ConfirmDiscardChanges, Resource.Drawable.warning, Resource.String.LabelYesButton, (b, d) =>
            {
                m_viewModel.DiscardChanges();
            }, Resource.String.LabelNoButton, (b, d) => { }).Show();
        }

        /// <summary>
        /// Bound in Initialize to changes of ScheduleModels. It reads the adapter's count rather
        /// than the list it is given. While m_lastOperation is None it only refreshes the adapter,
        /// so the prompt or empty layout stays visible.
        /// </summary>
        private void OnNotificationsSettingsViewModelChanged(IList<NotificationSchedule> newMonitoringViewModel)
        {
            Activity.RunOnUiThread(() =>
            {
                if (m_lastOperation != RestCallType.None)
                {
                    HideAllLayouts();

                    m_footerLayout.Visibility = ViewStates.Visible;
                    m_headerLayout.Visibility = ViewStates.Visible;

                    if (m_adapter.Count == 0)
                    {
                        DisplayEmptyListLayout(m_noSearchResults);
                    }
                    else
                    {
                        DisplayListLayout();
                    }
                }
                m_adapter.NotifyDataSetChanged();
            });
        }

        /// <summary>
        /// Tapping the error layout replays the recorded call: Load reloads the entity stored in
        /// SearchedEntity for MotionOn, Save repeats the save, and None does nothing.
        /// </summary>
        private void OnRetryLastOperation(object sender, EventArgs e)
        {
            switch (m_lastOperation)
            {
                case RestCallType.Load:
                    Task.Factory.StartNew(async () =>
                    {
                        // Last operation is always load
                        await LoadNotificationScheduleAsync(m_viewModel.SearchedEntity, NotificationSourceEventType.MotionOn);
                    });
                    break;
                case RestCallType.Save:
                    Task.Factory.StartNew(async () => { await SaveNotificationScheduleAsync(); });
                    break;
            }
        }

        /// <summary>
        /// Records Save before starting the task, so a failed save can be retried by tapping the
        /// error layout.
        /// </summary>
        private void OnSaveButtonClick(object sender, EventArgs e)
        {
            MessageBox.Create(Context, Resource.String.ConfirmSaveChanges, Resource.Drawable.warning, Resource.String.LabelYesButton, (b, d) =>
            {
                m_lastOperation = RestCallType.Save;

                Task.Factory.StartNew(async () => { await SaveNotificationScheduleAsync(); });
            }, Resource.String.LabelNoButton, (b, d) => { }).Show();
        }

        /// <summary>
        /// Opens the dialog for an existing schedule; Position indexes into the copied list. For
        /// example, with [A, B, C] and Position 1, a delete gives [A, C] and an update gives [A,
        /// B', C]. Only an update turns off AlwaysEnabled. A Position outside the list throws
        /// inside the callback.
        /// </summary>
        private void OnScheduleSelected(ScheduleSelectedEvent selectedEvent)
        {
            FragmentTransaction ft = ChildFragmentManager.BeginTransaction();
            AddScheduleDialog dialog = new AddScheduleDialog(selectedEvent.Schedule);

            dialog.ScheduleCreatedUpdated += (newSchedule, isDeleted) =>
            {
                List<NotificationSchedule> schedules = m_viewModel.ScheduleModels.ToList();
                if (isDeleted)
                {
                    schedules.RemoveAt(selectedEvent.Position);
                }
                else
                {
                    schedules[selectedEvent.Position] = newSchedule;
                    m_viewModel.AlwaysEnabled = false;
                }

                m_viewModel.ScheduleModels = schedules;
                m_viewModel.IsInDirtyState = true;
            };
            dialog.Show(ft, "Dialog Fragment");
        }

        /// <summary>
        /// Assigning to a property through the List indexer compiles only for a class, so the
        /// schedule object shared with the old list is changed in place. Reassigning the copied
        /// list then lets the view model see the change, and the dirty flag enables Save and
        /// Discard.
        /// </summary>
        private void OnScheduleStateChangedEvent(ScheduleStateChangedEvent stateChangedEvent)
        {
            List<NotificationSchedule> schedules = m_viewModel.ScheduleModels.ToList();
            schedules[stateChangedEvent.Position].IsEnabled = stateChangedEvent.IsEnabled;
            m_viewModel.ScheduleModels = schedules;
            m_viewModel.IsInDirtyState = true;
        }

        #region Private methods

        /// <summary>
        /// Sets seven layouts to Gone. m_notificationsettingslayout and m_scheduleListLayout are
        /// not touched. Callers then make visible only the layout they want.
        /// </summary>
        public void HideAllLayouts()
        {
            lock (m_lock)
            {
                m_loadingLayout.Visibility = ViewStates.Gone;
                m_errorLayout.Visibility = ViewStates.Gone;
                m_emptyListLayout.Visibility = ViewStates.Gone;
                m_warningLayout.Visibility = ViewStates.Gone;

                m_headerLayout.Visibility = ViewStates.Gone;
                m_footerLayout.Visibility = ViewStates.Gone;
                m_listLayout.Visibility = ViewStates.Gone;
            }
        }
        /// <summary>
        /// Requires m_rootView from OnCreateView and an attached Activity. It reads the channel
        /// state, creates the adapter over the view model, reads the strings, subscribes the
        /// handlers, looks up the views and attaches their handlers. It then picks the starting
        /// layout: disabled message, list or empty list for a given camera, or the prompt when
        /// cameraSelected is Guid.Empty.
        /// </summary>
        public void Initialize(NotificationsSettingsViewModel notificationsSettingsViewModel, Guid cameraSelected)
        {
            m_isNotificationChannelEnabled = m_notificationChannelManager.IsNotificationChannelEnabled(global::Android.App.Application.Context, NotificationsHelper.PrimaryChannel);
            m_viewModel = notificationsSettingsViewModel;
            m_adapter = new ScheduleBrowserAdapter(Activity, m_viewModel);

            m_rootView.FindViewById<ListView>(Resource.Id.ScheduleList).Adapter = m_adapter;
            m_errorMessageEnd = global::Android.App.Application.Context.GetString(Resource.String.MessageEntityBrowserRetry);
            m_noSearchResults = global::Android.App.Application.Context.GetString(Resource.String.LabelNoSchedulesFoundMessage);
            m_notificationsDisabled = global::Android.App.Application.Context.GetString(Resource.String.NotificationsDisabled);

            m_tokenCameraSelected = m_viewModel.RequestsBus.Subscribe(m_handlerCameraSelected);
            m_tokenCameraUnselectedEvent = m_viewModel.RequestsBus.Subscribe(m_handlerCameraUnselectedEvent);
            m_tokenScheduleSelectedEvent = m_viewModel.RequestsBus.Subscribe(m_handlerScheduleSelectedEvent);
            m_tokenScheduleStateChangedEvent = m_viewModel.RequestsBus.Subscribe(m_handlerScheduleStateChangedEvent);

            m_listLayout = m_rootView.FindViewById<LinearLayout>(Resource.Id.ScheduleListLayout);
            m_footerLayout = m_rootView.FindViewById<LinearLayout>(Resource.Id.ScheduleFooterLayout);
            m_headerLayout = m_rootView.FindViewById<LinearLayout>(Resource.Id.ScheduleHeaderLayout);
            m_warningLayout = m_rootView.FindViewById<LinearLayout>(Resource.Id.WarningLayout);
            m_emptyListLayout = m_rootView.FindViewById<LinearLayout>(Resource.Id.EmptyListLayout);
            m_emptyListTextView = m_rootView.FindViewById<TextView>(Resource.Id.EmptyListTextView);
            m_errorLayout = m_rootView.FindViewById<LinearLayout>(Resource.Id.ErrorLayout);
            m_errorLayout.Click += OnRetryLastOperation;
            m_errorTextView = m_errorLayout.FindViewById<TextView>(Resource.Id.ErrorText);
            m_loadingLayout = m_rootView.FindViewById<LinearLayout>(Resource.Id.LoadingLayout);

            // Uses the same resource id as m_listLayout; AdjustLayoutPositions changes the bottom
            // margin through this field.
            m_scheduleListLayout = m_rootView.FindViewById<LinearLayout>(Resource.Id.ScheduleListLayout);

            m_cancelLoadingButton = m_rootView.FindViewById<ImageButton>(Resource.Id.CancelEntityLoading);
            m_cancelLoadingButton.Click += OnCancelLoadingClick;

            m_saveButton = m_rootView.FindViewById<Button>(Resource.Id.SaveButton);
            m_saveButton.Click += OnSaveButtonClick;

            m_discardButton = m_rootView.FindViewById<Button>(Resource.Id.DiscardButton);
            m_discardButton.Click += OnDiscardButtonClick;

            m_addButton = m_rootView.FindViewById<ImageButton>(Resource.Id.AddButton);
            m_addButton.Click += OnAddScheduleClick;

            m_switchAlwaysEnabledButton = m_rootView.FindViewById<Switch>(Resource.Id.SwitchAlwaysEnabled);
            // Set before the handler is attached, so this assignment does not run it.
            m_switchAlwaysEnabledButton.Checked = false;
            // Marks the model dirty only when the new state differs from AlwaysEnabled. When the
            // one-way binding sets Checked from the view model, the values already match, so no
            // dirty state appears. The adapter refresh lets rows reflect the new mode.
            m_switchAlwaysEnabledCheckChangeHandler =
                (sender, e) =>
                {
                    if (m_viewModel.AlwaysEnabled != e.IsChecked)
                    {
                        m_viewModel.IsInDirtyState = true;
                    }

                    m_viewModel.AlwaysEnabled = e.IsChecked;
                    m_adapter.NotifyDataSetChanged();
                };

            m_switchAlwaysEnabledButton.CheckedChange += m_switchAlwaysEnabledCheckChangeHandler;


            HideAllLayouts();

            // With notifications disabled, the method returns here: the Save and Discard buttons
            // keep their current state and no bindings are created.
            if (!m_isNotificationChannelEnabled)
            {
                DisplayEmptyListLayout(m_notificationsDisabled);
                return;
            }
            else
            {
                if (cameraSelected != Guid.Empty)
                {
                    m_footerLayout.Visibility = ViewStates.Visible;
                    m_headerLayout.Visibility = ViewStates.Visible;

                    if (m_adapter.Count == 0)
                    {
                        DisplayEmptyListLayout(m_noSearchResults);
                    }
                    else
                    {
                        DisplayListLayout();
                    }
                }
                else
                {
                    DisplayPromptLayout();
                }
            }

            // Both start disabled; once bound, IsInDirtyState drives their Enabled state.
            m_saveButton.Enabled = false;
            m_discardButton.Enabled = false;
            if (notificationsSettingsViewModel != null)
            {
                IBindingSet<NotificationsSettingsViewModel> bindingSet = notificationsSettingsViewModel.CreateDefaultBindingSet();
                // The guard skips the action once the fragment's Java peer is gone (Handle is
                // zero) or OnDestroy has cleared the view model.
                bindingSet.BindAction(OnNotificationsSettingsViewModelChanged, vm => vm.ScheduleModels, () => Handle != IntPtr.Zero && m_viewModel != null);
                bindingSet.BindOneWay(m_switchAlwaysEnabledButton, sw => sw.Checked, vm => vm.AlwaysEnabled);
                bindingSet.BindOneWay(m_saveButton, btn => btn.Enabled, vm => vm.IsInDirtyState);
                bindingSet.BindOneWay(m_discardButton, btn => btn.Enabled, vm => vm.IsInDirtyState);
            }
        }

        /// <summary>
        /// Inflates with attachToRoot false because the fragment manager adds the returned view to
        /// its container. The root is stored for Initialize.
        /// </summary>
        public override global::Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            m_rootView = inflater.Inflate(Resource.Layout.notificationsettings_layout, container, false);
            m_notificationsettingslayout = m_rootView.FindViewById<LinearLayout>(Resource.Id.notificationsettingslayout);
            return m_rootView;
        }

        /// <summary>
        /// Replaces the layout's params with new RelativeLayout params of the same width and
        /// height. With items in the adapter, it pins the layout to the parent's bottom and sets
        /// the list's bottom margin to the layout's height. For example, a height of 120 px gives a
        /// list margin of 120, so the two do not overlap. With no items, it pins the layout to the
        /// top with a 2 px margin and clears the list margin. A failed cast or other error is
        /// logged and the layout keeps its old params.
        /// </summary>
        private void AdjustLayoutPositions(LinearLayout layout)
        {
            try
            {
                using (var layoutParameters = (RelativeLayout.LayoutParams)layout.LayoutParameters)
                using (var scheduleListParameters = (RelativeLayout.LayoutParams)m_scheduleListLayout.LayoutParameters)
                {
                    if (m_adapter.Count > 0)
                    {
                        RelativeLayout.LayoutParams relativeLayout = new RelativeLayout.LayoutParams(layoutParameters.Width, layoutParameters.Height);
                        relativeLayout.AddRule(LayoutRules.AlignParentBottom);
                        layout.LayoutParameters = relativeLayout;
                        scheduleListParameters.BottomMargin = layoutParameters.Height;
                    }
                    else
                    {
                        RelativeLayout.LayoutParams relativeLayout = new RelativeLayout.LayoutParams(layoutParameters.Width, layoutParameters.Height);
                        relativeLayout.AddRule(LayoutRules.AlignParentTop);
                        relativeLayout.TopMargin = 2;
                        layout.LayoutParameters = relativeLayout;
                        scheduleListParameters.BottomMargin = 0;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
            }
        }

        /// <summary>
        /// Unlike the other Display methods, it does not hide anything first; callers run
        /// HideAllLayouts before it.
        /// </summary>
        private void DisplayEmptyListLayout(string message)
        {
            lock (m_lock)
            {
                m_emptyListTextView.Text = message;
                m_emptyListLayout.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Hides everything, repositions the error layout against the list, then shows it with the
        /// formatted text. Tapping it triggers OnRetryLastOperation.
        /// </summary>
        private void DisplayErrorLayout(string errorMessage)
        {
            lock (m_lock)
            {
                HideAllLayouts();
                AdjustLayoutPositions(m_errorLayout);
                m_errorLayout.Visibility = ViewStates.Visible;
                string error = String.Format(CultureInfo.InvariantCulture, ErrorMessageFormat, errorMessage, m_errorMessageEnd);
                m_errorTextView.Text = error;
            }
        }

        private void DisplayListLayout()
        {
            lock (m_lock)
            {
                m_listLayout.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Replaces whatever is showing with the loading layout, which holds the button that
        /// cancels the load.
        /// </summary>
        private void DisplayLoadingLayout()
        {
            lock (m_lock)
            {
                HideAllLayouts();
                m_loadingLayout.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// The warning layout doubles as the prompt shown while no camera is selected.
        /// </summary>
        private void DisplayPromptLayout()
        {
            lock (m_lock)
            {
                HideAllLayouts();
                m_warningLayout.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Awaits the view-model load and turns failures into a message.
        /// NotificationServiceException gives its status description, and any other exception gives
        /// the Unknown description. An empty message means success. The result is drawn on the UI
        /// thread only while m_lastOperation is not None, so a cancelled or unselected load leaves
        /// the layouts alone.
        /// </summary>
        private async Task LoadNotificationScheduleAsync(Guid cameraGuid, NotificationSourceEventType sourceEvent)
        {
            string errorMessage = string.Empty;

            try
            {
                await m_viewModel.LoadNotificationScheduleAsync(cameraGuid, sourceEvent);
            }
            catch (NotificationServiceException ex)
            {
                errorMessage = ex.ErrorStatus.GetDescription();
                Logger.TraceError(ex);
            }

            catch (Exception ex)
            {
                errorMessage = NotificationServiceErrorStatus.Unknown.GetDescription();
                Logger.TraceError(ex);
            }

            // The catch logs errors raised while updating views, so they do not propagate out of
            // the posted action.
            Activity.RunOnUiThread(() =>
            {
                try
                {
                    if (m_lastOperation != RestCallType.None)
                    {
                        if (String.IsNullOrEmpty(errorMessage))
                        {
                            HideAllLayouts();

                            m_footerLayout.Visibility = ViewStates.Visible;
                            m_headerLayout.Visibility = ViewStates.Visible;

                            if (m_adapter.Count == 0)
                            {
                                DisplayEmptyListLayout(m_noSearchResults);
                            }
                            else
                            {
                                DisplayListLayout();
                            }
                            m_adapter.NotifyDataSetChanged();
                        }
                        else
                        {
                            DisplayErrorLayout(errorMessage);
                        }
                    }
                }

                catch (Exception ex)
                {
                    Logger.TraceError(ex);
                }
            });
        }

        /// <summary>
        /// Starts the page type given by ICommonViewsProvider with the notification bundle as an
        /// extra, then finishes the current activity. NewTask is needed because the activity is
        /// started from the application context rather than from an activity.
        /// </summary>
        private void NavigateToPlayback(Bundle notificationData)
        {
            ICommonViewsProvider commonViewsProvider = DependencyResolver.Container.Resolve<ICommonViewsProvider>();
            Intent intent = new Intent(Activity.ApplicationContext, commonViewsProvider.LogicalViewPageType);

            intent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
            intent.PutExtra(IntentParameterType.NotificationBundle.ToExtraString(), notificationData);
            Activity.ApplicationContext.StartActivity(intent);

            Activity.Finish();
        }

        /// <summary>
        /// Discards the view-model data before posting the layout change. The header and footer
        /// stay hidden, and the adapter refresh empties the visible list.
        /// </summary>
        private void ResetDefaultState()
        {
            m_viewModel.DiscardAll();

            Activity.RunOnUiThread(() =>
            {
                HideAllLayouts();

                if (!m_isNotificationChannelEnabled)
                {
                    DisplayEmptyListLayout(m_notificationsDisabled);
                }
                else
                {
                    DisplayPromptLayout();
                }

                m_adapter.NotifyDataSetChanged();
            });
        }

        /// <summary>
        /// Shows the loading layout, awaits SaveSchedule and maps failures to a message the same
        /// way loading does. Unlike loading, it does not check m_lastOperation, so the outcome is
        /// always drawn: the list or empty layout on success, the error layout otherwise.
        /// </summary>
        private async Task SaveNotificationScheduleAsync()
        {
            string errorMessage = string.Empty;

            Activity.RunOnUiThread(() =>
            {
                HideAllLayouts();
                DisplayLoadingLayout();
            });

            try
            {
                await m_viewModel.SaveSchedule();
            }

            catch (NotificationServiceException ex)
            {
                errorMessage = ex.ErrorStatus.GetDescription();
                Logger.TraceError(ex);
            }

            catch (Exception ex)
            {
                errorMessage = NotificationServiceErrorStatus.Unknown.GetDescription();
                Logger.TraceError(ex);
            }

            Activity.RunOnUiThread(() =>
            {
                try
                {
                    if (String.IsNullOrEmpty(errorMessage))
                    {
                        HideAllLayouts();

                        m_footerLayout.Visibility = ViewStates.Visible;
                        m_headerLayout.Visibility = ViewStates.Visible;

                        if (m_adapter.Count == 0)
                        {
                            DisplayEmptyListLayout(m_noSearchResults);
                        }
                        else
                        {
                            DisplayListLayout();
                        }

                        m_adapter.NotifyDataSetChanged();
                    }
                    else
                    {
                        DisplayErrorLayout(errorMessage);
                    }
                }
                catch (Exception ex)
                {
                    Logger.TraceError(ex);
                }
            });
        }

        /// <summary>
        /// Stores the camera id in SearchedEntity before starting, so a retry and the cancel event
        /// refer to the same entity. The load always asks for MotionOn and runs as an unawaited
        /// background task.
        /// </summary>
        private void StartLoadingSettings(Guid cameraId)
        {
            m_viewModel.SearchedEntity = cameraId;
            Task.Factory.StartNew(async () =>
             {
                 await LoadNotificationScheduleAsync(cameraId, NotificationSourceEventType.MotionOn);
             });

        }

        #endregion

        #region Types

        /// <summary>
        /// None is declared last, so default(RestCallType) is Save; m_lastOperation therefore needs
        /// its explicit None initializer.
        /// </summary>
        private enum RestCallType
        {
            Save,
            Load,
            None
        }

        #endregion
	}
}
