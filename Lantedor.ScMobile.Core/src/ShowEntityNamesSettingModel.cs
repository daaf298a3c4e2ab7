namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// Show entity names setting.
    /// </summary>
    public class ShowEntityNamesSettingModel
    {
        #region Public Properties
        /// <summary>
        /// Indicates if the video on live tile show default entity names meaning that entities that has no name will get their
        /// default value displayed - cameras and I/O should always have a default name when displayed.
        /// </summary>
        public bool IsDefaultShowEntityNamesEnabled
        {
            // Defaults to false in the constructor.
            get;
            set;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Constructor.
        /// </summary>
        public ShowEntityNamesSettingModel()
        {
            // Off unless the user turns it on.
            IsDefaultShowEntityNamesEnabled = false;
        }

        #endregion
    }
}
