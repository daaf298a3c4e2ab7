namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// Ssl setting.
    /// </summary>
    public class SslSettingModel
    {
        #region Public methods

        /// <summary>
        /// Constructor.
        /// </summary>
        public SslSettingModel()
        {
            // SSL video is allowed by default.
            IsSslEnabled = true;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Indicates if the video player can receive ssl video from the server.
        /// </summary>
        public bool IsSslEnabled
        {
            get;
            set;
        }
        #endregion
    }
}
