namespace Lantedor.ScMobile.Android.Core
{
    using System;
    using Lantedor.Mobile.Core.Android.Mvvm;
    using Lantedor.ScMobile.Core.Entities;

    /// <summary>
    /// View model of the old playback seek dialog (mobile servers without the video sequence
    /// service): a date and time chosen in the camera's local time, handed back in UTC.
    /// </summary>
    public class OldPlaybackSeekViewModelWrapper : ViewModelWrapperBase<OldPlaybackSeekViewModelWrapper>
    {
        private readonly Action<DateTime> m_callback;
        private readonly int m_utcOffsetInMinutes;
        private DateTime m_seekTime;

        public OldPlaybackSeekViewModelWrapper(INavigationProvider navigationProvider, Camera camera, FrameTime utcDefaultSeekTime, Action<DateTime> callback, int dialogWidth)
            : base(navigationProvider)
        {
            Camera = camera;
            m_callback = callback;

            // Without a frame time the dialog starts at the device's current time.
            var utcTime = utcDefaultSeekTime != null && utcDefaultSeekTime.UtcTimestamp != default(DateTime) ? utcDefaultSeekTime.UtcTimestamp : DateTime.UtcNow;
            m_utcOffsetInMinutes = utcDefaultSeekTime != null ? utcDefaultSeekTime.UtcOffset : (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMinutes;
            m_seekTime = DateTime.SpecifyKind(utcTime.AddMinutes(m_utcOffsetInMinutes), DateTimeKind.Local);
            TimeZoneId = utcDefaultSeekTime?.TimeZoneAbbreviation;

            // Times after now (in camera time) hold no recording yet.
            StartInvalidTime = DateTime.SpecifyKind(DateTime.UtcNow.AddMinutes(m_utcOffsetInMinutes), DateTimeKind.Local);

            // These servers cannot list the recorded sequences.
            SequenceQueryState = new AvailableRecordingQueryResult(PlaybackSequenceQueryState.ServiceNotProvidedByServer);
            SeekCommand = new ViewCommand(Seek);
        }

        public Camera Camera { get; private set; }

        /// <summary>
        /// The time to seek to, in the camera's local time.
        /// </summary>
        public DateTime SeekTime
        {
            get { return m_seekTime; }
            set
            {
                m_seekTime = value;
                RaisePropertyChanged(nameof(SeekTime));
                RaisePropertyChanged(nameof(SeekEnabled));
            }
        }

        /// <summary>
        /// A seek into the future is refused.
        /// </summary>
        public bool SeekEnabled => StartInvalidTime == null || m_seekTime < StartInvalidTime.Value;

        public string TimeZoneId { get; private set; }

        public DateTime? StartInvalidTime { get; private set; }

        public AvailableRecordingQueryResult SequenceQueryState { get; private set; }

        public IViewCommand SeekCommand { get; private set; }

        private void Seek()
        {
            if (!SeekEnabled)
            {
                return;
            }

            var utcSeekTime = DateTime.SpecifyKind(m_seekTime.AddMinutes(-m_utcOffsetInMinutes), DateTimeKind.Utc);
            m_callback?.Invoke(utcSeekTime);
            NavigationProvider.NavigateBack();
        }
    }
}
