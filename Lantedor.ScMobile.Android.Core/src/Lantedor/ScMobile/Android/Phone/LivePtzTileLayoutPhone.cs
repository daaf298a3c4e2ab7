/*
 * Builds the phone version of the live PTZ camera tile. SpecializedInitialize inflates the
 * live_ptz_tile layout into this view and stores its child views in fields declared outside this
 * class. UpdateDeviceSpecificBindings then ties the frame-resolution label to the view model with
 * one-way bindings. That method dereferences m_frameResolutionTextView, which only
 * SpecializedInitialize assigns, so initialization must run before the bindings are updated.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Lantedor.Mobile.Core.Android;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.ScMobile.Android.Core;

namespace Lantedor.ScMobile.Android.Phone
{
    /// <summary>
    /// Phone subclass of LivePtzTileLayout; it adds no fields of its own and only supplies the
    /// layout, the view lookups and the frame-resolution bindings.
    /// </summary>
    public class LivePtzTileLayoutPhone : LivePtzTileLayout
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="Lantedor.ScMobile.Android.Phone.LivePtzTileLayoutPhone" /> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public LivePtzTileLayoutPhone(Context context)
            : base(context)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Lantedor.ScMobile.Android.Phone.LivePtzTileLayoutPhone" /> class.
        /// </summary>
        /// <param name="javaReference">The the reference from the JVM/Dalvik.</param>
        /// <param name="transfer">The flags.</param>
        protected LivePtzTileLayoutPhone(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        #endregion

        #region Protected methods

        /// <summary>
        ///     Releases the unmanaged resources used by the
        ///     <see cref="Lantedor.ScMobile.Android.Phone.LivePtzTileLayoutPhone" /> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">
        ///     True to release both managed and unmanaged resources; false to release only unmanaged
        ///     resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // When m_disposed is already true the whole call is skipped, so base.Dispose is not
            // reached a second time through this override.
            if (!m_disposed)
            {
                // Nothing is released here beyond what the base class does; every view field is
                // owned and cleaned up outside this class.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        ///     Specializeds the initialization of the control based on the current device make and model.
        /// </summary>
        /// <param name="context">The context.</param>
        protected override void SpecializedInitialize(Context context)
        {
            // The cast assumes the context returns a LayoutInflater for this service name; any
            // other result would throw an InvalidCastException.
            var li = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            // Passing true for attachToRoot makes the inflated views children of this tile, which
            // is why the FindViewById calls below can find them. Without it, every lookup would
            // return null.
            li.Inflate(global::Lantedor.ScMobile.Android.Core.Resource.Layout.live_ptz_tile, this, true);

            // Find the controls of interest
            m_tileContentLayout = FindViewById<RelativeLayout>(global::Lantedor.ScMobile.Android.Core.Resource.Id.CameraTileContent);
            // FindViewById returns null for an id the inflated layout does not contain, so each
            // field below is only as complete as live_ptz_tile.
            m_tileHeaderLayout = FindViewById<RelativeLayout>(global::Lantedor.ScMobile.Android.Core.Resource.Id.TileHeaderLayout);
            m_cameraNameTextView = FindViewById<TextView>(global::Lantedor.ScMobile.Android.Core.Resource.Id.CameraNameTextView);
            m_entityImageView = FindViewById<ImageView>(global::Lantedor.ScMobile.Android.Core.Resource.Id.EntityImage);
            m_entitySyncImageView = FindViewById<ImageView>(global::Lantedor.ScMobile.Android.Core.Resource.Id.EntitySyncImage);
            m_videoFrameView = FindViewById<ImageView>(global::Lantedor.ScMobile.Android.Core.Resource.Id.VideoFrameImage);
            m_progressMessageLayout = FindViewById<RelativeLayout>(global::Lantedor.ScMobile.Android.Core.Resource.Id.ProgressMessageLayout);
            m_progressMessageTextView = FindViewById<TextView>(global::Lantedor.ScMobile.Android.Core.Resource.Id.ProgressMessageTextView);
            m_progressImage = FindViewById<ProgressBar>(global::Lantedor.ScMobile.Android.Core.Resource.Id.TileProgressImage);
            m_errorMessageLayout = FindViewById<RelativeLayout>(global::Lantedor.ScMobile.Android.Core.Resource.Id.CameraTileErrorLayout);
            m_errorMessage = FindViewById<TextView>(global::Lantedor.ScMobile.Android.Core.Resource.Id.CameraTileErrorMessage);
            // The PTZ-specific views (pointer, command progress, speed label, gestures surface,
            // preset spinner) are looked up alongside the common tile views.
            m_ptzPointerImageView = FindViewById<ImageView>(global::Lantedor.ScMobile.Android.Core.Resource.Id.PtzSelectorPointer);
            m_ptzProgressImage = FindViewById<ProgressBar>(global::Lantedor.ScMobile.Android.Core.Resource.Id.PtzCommandProgressImage);
            m_ptzSpeedTextView = FindViewById<TextView>(global::Lantedor.ScMobile.Android.Core.Resource.Id.PtzSpeedTextView);
            m_tileHeaderControlsLayout = FindViewById<LinearLayout>(global::Lantedor.ScMobile.Android.Core.Resource.Id.TileHeaderControls);
            m_tileFooterControlsLayout = FindViewById<RelativeLayout>(global::Lantedor.ScMobile.Android.Core.Resource.Id.TileFooterControls);
            m_bigPlayButton = FindViewById<ImageButton>(global::Lantedor.ScMobile.Android.Core.Resource.Id.BigPlayButton);
            m_stopPtzModeButton = FindViewById<ImageButton>(global::Lantedor.ScMobile.Android.Core.Resource.Id.StopPtzModeButton);
            m_ptzGesturesDrawableImageView = FindViewById<ImageView>(global::Lantedor.ScMobile.Android.Core.Resource.Id.PtzGesturesDrawableSurface);
            m_ptzPresetSpinner = FindViewById<Spinner>(global::Lantedor.ScMobile.Android.Core.Resource.Id.PtzPresetSpinner);
            m_ptzPresetLayout = FindViewById<RelativeLayout>(global::Lantedor.ScMobile.Android.Core.Resource.Id.PtzPresetButtonLayout);
            m_snapshotButton = FindViewById<ImageButton>(global::Lantedor.ScMobile.Android.Core.Resource.Id.SnapshotButton);
            m_snapshotButtonWrapper = FindViewById<LinearLayout>(global::Lantedor.ScMobile.Android.Core.Resource.Id.SnapshotButtonWrapper);
            m_addBookmarkButton = FindViewById<ImageButton>(global::Lantedor.ScMobile.Android.Core.Resource.Id.AddBookmarkButton);
            m_addBookmarkButtonWrapperLayout = FindViewById<LinearLayout>(global::Lantedor.ScMobile.Android.Core.Resource.Id.AddBookmarkButtonWrapper);
            m_frameResolutionTextView = FindViewById<TextView>(global::Lantedor.ScMobile.Android.Core.Resource.Id.FrameResolution);
            m_digitalZoomButton = FindViewById<ImageButton>(global::Lantedor.ScMobile.Android.Core.Resource.Id.DigitalZoomButton);
            // ZoomLevelView is a custom view type, and the generic FindViewById performs the cast
            // to it.
            m_zoomLevel = FindViewById<ZoomLevelView>(global::Lantedor.ScMobile.Android.Core.Resource.Id.ZoomLevel);
        }

        /// <summary>
        ///     Updates the device specific bindings.
        /// </summary>
        /// <param name="bindingSet">The binding set.</param>
        protected override void UpdateDeviceSpecificBindings(IBindingSet<LivePtzCameraTileViewModelWrapper> bindingSet)
        {
            // Reads the current visibility and assigns the same value back, so the view's state is
            // unchanged when the binding below is added.
            ViewStates viewState = m_frameResolutionTextView.Visibility;
            m_frameResolutionTextView.Visibility = viewState;
            // Visibility follows ShowFrameResolution through m_frameResolutionVisibilityConverter,
            // which is not assigned in this class. Being one-way, changes made on the view never
            // flow back to the view model.
            bindingSet.BindOneWay(m_frameResolutionTextView, t => t.Visibility, vm => vm.ShowFrameResolution,
                                  m_frameResolutionVisibilityConverter);

            // Same read-and-write-back step as for visibility, applied to the text before its
            // binding is added.
            string txt = m_frameResolutionTextView.Text;
            m_frameResolutionTextView.Text = txt;
            // No converter is given, so FrameResolutionText is assigned to the label's Text as it
            // stands.
            bindingSet.BindOneWay(m_frameResolutionTextView, t => t.Text, vm => vm.FrameResolutionText);
        }

        #endregion
    }
}
