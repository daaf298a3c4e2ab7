/*
 * Builds the phone version of the live PTZ camera tile: it inflates the live_ptz_tile layout into
 * itself, stores each child control in fields declared by LivePtzTileLayout, and binds the frame
 * resolution label to the view model. Both methods override hooks of LivePtzTileLayout.
 * UpdateDeviceSpecificBindings reads m_frameResolutionTextView, so SpecializedInitialize must have
 * filled the fields before the bindings are built.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Sollarel.Android.Core;
using Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States;
using JetBrains.Annotations;
using Resource = Lantedor.Sollarel.Android.Core.Resource;

namespace Lantedor.Sollarel.Android.Phone
{
    public class LivePtzTileLayoutPhone : LivePtzTileLayout
    {
        public LivePtzTileLayoutPhone(Context context) : base(context)
        {
        }

        /// <summary>
        /// Constructor used by the Xamarin.Android runtime when it wraps an existing Java view
        /// instance.
        /// </summary>
        protected LivePtzTileLayoutPhone(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Adds no cleanup of its own. The m_disposed check means base.Dispose runs only while the
        /// tile is not yet marked disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                base.Dispose(disposing);
            }
        }

        protected override void SpecializedInitialize(Context context)
        {
            var layoutInflater = (LayoutInflater) context.GetSystemService(Context.LayoutInflaterService);
            // attachToRoot is true, so the inflated views become children of this tile, and the
            // FindViewById calls below can find them on this view.
            layoutInflater.Inflate(Resource.Layout.live_ptz_tile, this, true);

            // Each control is looked up by its id in live_ptz_tile; FindViewById returns null for
            // an id the layout lacks.
            m_tileContentLayout = FindViewById<RelativeLayout>(Resource.Id.CameraTileContent);
            m_tileHeaderLayout = FindViewById<RelativeLayout>(Resource.Id.TileHeaderLayout);
            m_cameraNameTextView = FindViewById<TextView>(Resource.Id.CameraNameTextView);
            m_entityImageView = FindViewById<ImageView>(Resource.Id.EntityImage);
            m_entitySyncImageView = FindViewById<ImageView>(Resource.Id.EntitySyncImage);
            m_videoFrameView = FindViewById<ImageView>(Resource.Id.VideoFrameImage);
            m_progressMessageLayout = FindViewById<RelativeLayout>(Resource.Id.ProgressMessageLayout);
            m_progressMessageTextView = FindViewById<TextView>(Resource.Id.ProgressMessageTextView);
            m_progressImage = FindViewById<ProgressBar>(Resource.Id.TileProgressImage);
            m_errorMessageLayout = FindViewById<RelativeLayout>(Resource.Id.CameraTileErrorLayout);
            m_errorMessage = FindViewById<TextView>(Resource.Id.CameraTileErrorMessage);
            m_ptzPointerImageView = FindViewById<ImageView>(Resource.Id.PtzSelectorPointer);
            m_ptzProgressImage = FindViewById<ProgressBar>(Resource.Id.PtzCommandProgressImage);
            m_ptzSpeedTextView = FindViewById<TextView>(Resource.Id.PtzSpeedTextView);
            m_tileHeaderControlsLayout = FindViewById<LinearLayout>(Resource.Id.TileHeaderControls);
            m_tileFooterControlsLayout = FindViewById<RelativeLayout>(Resource.Id.TileFooterControls);
            m_bigPlayButton = FindViewById<ImageButton>(Resource.Id.BigPlayButton);
            m_stopPtzModeButton = FindViewById<ImageButton>(Resource.Id.StopPtzModeButton);
            m_ptzGesturesDrawableImageView = FindViewById<ImageView>(Resource.Id.PtzGesturesDrawableSurface);
            m_snapshotButton = FindViewById<ImageButton>(Resource.Id.SnapshotButton);
            m_addBookmarkButton = FindViewById<ImageButton>(Resource.Id.AddBookmarkButton);
            m_frameResolutionTextView = FindViewById<TextView>(Resource.Id.FrameResolution);
            m_digitalZoomButton = FindViewById<ImageButton>(Resource.Id.DigitalZoomButton);
            m_zoomLevel = FindViewById<ZoomLevelView>(Resource.Id.ZoomLevel);
        }

        protected override void UpdateDeviceSpecificBindings([NotNull] IBindingSet<LivePtzCameraTileViewModelWrapper> bindingSet)
        {
            var frameResolutionVisibility = m_frameResolutionTextView.Visibility;
            m_frameResolutionTextView.Visibility = frameResolutionVisibility;
            // Visibility follows ShowFrameResolution through m_frameResolutionVisibilityConverter,
            // and Text follows FrameResolutionText, so the label shows or hides and updates as the
            // view model changes.
            bindingSet.BindOneWay(m_frameResolutionTextView, t => t.Visibility, vm => vm.ShowFrameResolution, m_frameResolutionVisibilityConverter);

            var frameResolutionText = m_frameResolutionTextView.Text;
            m_frameResolutionTextView.Text = frameResolutionText;
            bindingSet.BindOneWay(m_frameResolutionTextView, t => t.Text, vm => vm.FrameResolutionText);
        }
    }
}
