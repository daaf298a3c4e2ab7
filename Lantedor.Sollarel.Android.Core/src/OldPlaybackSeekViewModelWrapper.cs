namespace Lantedor.Sollarel.Android.Core
{
    using System;
    using Lantedor.Mobile.Core.Android.Mvvm;
    using Lantedor.ScMobile.Core.Entities;

    /// <summary>
    /// View model of the date and time picker for servers that cannot list their recordings: the
    /// picked time (in the camera's time) goes to the callback.
    /// </summary>
    public class OldPlaybackSeekViewModelWrapper : ViewModelWrapperBase<OldPlaybackSeekViewModelWrapper>
    {
        /// <summary>
        /// May be null; Seek then only navigates back.
        /// </summary>
        private readonly Action<DateTime> m_callback;
        private DateTime m_seekTime;

        public OldPlaybackSeekViewModelWrapper(INavigationProvider navigationProvider, Camera camera, DateTime defaultSeekTimeLocalToCamera, string timeZoneAbbreviation, Action<DateTime> callback, Guid connectionId)
            : base(navigationProvider)
        {
            Camera = camera;
            ConnectionId = connectionId;
            m_callback = callback;
            m_seekTime = defaultSeekTimeLocalToCamera;
            // Holds the abbreviation passed in, despite the name.
            TimeZoneId = timeZoneAbbreviation;
            SeekCommand = new ViewCommand(Seek);
        }

        public Camera Camera { get; private set; }

        public Guid ConnectionId { get; private set; }

        public DateTime SeekTime
        {
            get { return m_seekTime; }
            set
            {
                m_seekTime = value;
                RaisePropertyChanged(nameof(SeekTime));
            }
        }

        public string TimeZoneId { get; private set; }

        public IViewCommand SeekCommand { get; private set; }

        /// <summary>
        /// Passes the picked time, in the camera's time, to the callback before leaving the page.
        /// </summary>
        private void Seek()
        {
            m_callback?.Invoke(m_seekTime);
            NavigationProvider.NavigateBack();
        }
    }
}
