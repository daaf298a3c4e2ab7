/*
 * Mapped counterpart of Settings, holding the debug-mode, tile-resolution and secured-screen
 * flags.
 */
namespace Lantedor.ScMobile.Core {
    public class DebugSettingsModel {
        public bool DebugModeEnabled { get; set; }
        public bool ShowResolutionOnTiles { get; set; }
        public bool SecuredScreen { get; set; }
    }
}
