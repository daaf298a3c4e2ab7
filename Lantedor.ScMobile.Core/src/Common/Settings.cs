/*
 * Holds three serializable user flags, with SecuredScreen on by default, and copies them with
 * Clone.
 */
using System.Runtime.Serialization;

namespace Lantedor.ScMobile.Core.Common
{
    [DataContract]
    public class Settings
    {
        #region Constants

        public static readonly string StoreKey = "Settings";

        #endregion

        #region Public

        [DataMember]
        public bool DebugModeEnabled { get; set; }

        [DataMember]
        public bool ShowResolutionOnTiles { get; set; }

        [DataMember]
        public bool SecuredScreen { get; set; }

        public Settings()
        {
            // Only SecuredScreen defaults to true; the other two flags start false.
            SecuredScreen = true;
        }

        public Settings Clone()
        {
            bool debugMode = DebugModeEnabled;
            bool showResolution = ShowResolutionOnTiles;
            // All three flags are bool values, so the copy shares no state with the original.
            return new Settings { DebugModeEnabled = debugMode, ShowResolutionOnTiles = showResolution, SecuredScreen = SecuredScreen };
        }
        #endregion
    }
}
