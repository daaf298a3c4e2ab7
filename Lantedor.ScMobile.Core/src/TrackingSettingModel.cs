namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// Activity tracking setting.
    /// </summary>
    public class TrackingSettingModel
    {
        #region Public methods

        /// <summary>
        /// Constructor.
        /// </summary>
        public TrackingSettingModel()
        {
            // Tracking is on by default.
            IsTrackingEnabled = true;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Indicates if tracking is enable or disable.
        /// </summary>
        public bool IsTrackingEnabled
        {
            get;
            set;
        }
                #endregion
    }
}
