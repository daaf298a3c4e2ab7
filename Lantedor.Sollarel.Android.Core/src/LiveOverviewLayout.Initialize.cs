namespace Lantedor.Sollarel.Android.Core
{
    using global::Android.Content;
    using global::Android.Views;
    using global::Android.Widget;
    using Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States;

    // The constructors' Initialize: inflates the overview layout, finds its views and builds the
    // converters the bindings use.
    public partial class LiveOverviewLayout
    {
        private void Initialize(Context context)
        {
            // Attaches the inflated views to this layout, so the FindViewById calls below only
            // find them after this line.
            LayoutInflater.From(context).Inflate(Resource.Layout.live_overview_layout, this, true);

            m_tileContentLayout = FindViewById<RelativeLayout>(Resource.Id.CameraLiveOverviewContent);
            m_videoFrameView = FindViewById<ImageView>(Resource.Id.VideoLiveOverviewFrameImage);
            m_progressMessageLayout = FindViewById<RelativeLayout>(Resource.Id.OverviewProgressMessageLayout);
            m_progressMessageTextView = FindViewById<TextView>(Resource.Id.OverviewProgressMessageTextView);
            m_progressImage = FindViewById<ProgressBar>(Resource.Id.OverviewProgressImage);
            m_errorMessageLayout = FindViewById<RelativeLayout>(Resource.Id.CameraOverviewErrorLayout);
            m_errorMessage = FindViewById<TextView>(Resource.Id.CameraOverviewErrorMessage);
            m_resumeButton = FindViewById<ImageButton>(Resource.Id.ResumeButton);

            m_progressLayoutVisibilityConverter = new CameraTileStateVisibilityConverter(CameraTileStateType.Contacting, CameraTileStateType.Starting, CameraTileStateType.Buffering,
                CameraTileStateType.ConnectedWaiting, CameraTileStateType.CameraOffline, CameraTileStateType.NoVideo, CameraTileStateType.CameraBlocked, CameraTileStateType.EndReached);
            m_progressVisibilityConverter = new CameraTileStateVisibilityConverter(CameraTileStateType.Contacting, CameraTileStateType.Starting, CameraTileStateType.Buffering, CameraTileStateType.ConnectedWaiting);
            m_cameraStateMessageConverter = new CameraTileStateMessageConverter();
            m_cameraErrorMessageConverter = new CameraTileStateErrorConverter();
            // Error states show the error layout, whose text comes from the error converter.
            m_errorLayoutVisibilityConverter = new CameraTileStateVisibilityConverter(CameraTileStateType.Error);
            m_resumeButtonVisibilityConverter = new CameraTileStateVisibilityConverter(CameraTileStateType.Stopped);
        }
    }
}
