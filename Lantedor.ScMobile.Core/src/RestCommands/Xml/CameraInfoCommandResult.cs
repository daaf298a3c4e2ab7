/*
 * Plain holder for a camera's capability flags, one bool per permission or supported control. The
 * parameterless constructor leaves every flag false, and the other constructor sets all twelve at
 * once.
 */
namespace Lantedor.ScMobile.Core.RestCommands.Xml
{
    public class CameraInfoCommandResult
    {
        public bool CanAddBookmark { get; set; }

        public bool CanCenterOnClick { get; set; }

        public bool CanExecuteBasicPtzOperations { get; set; }

        public bool CanRecordManually { get; set; }

        public bool CanUseDigitalZoom { get; set; }

        public bool CanUseFocusIrisElements { get; set; }

        public bool CanUsePresets { get; set; }

        public bool CanUseSpecificCommands { get; set; }

        public bool CanViewLive { get; set; }

        public bool CanViewPlayback { get; set; }

        public bool SupportFocusElement { get; set; }

        public bool SupportIrisElement { get; set; }

        public CameraInfoCommandResult()
        {
        }

        /// <summary>
        /// All twelve parameters are bool, so the compiler cannot catch arguments passed in the
        /// wrong order. Callers must follow this sequence exactly; it matches the order of the
        /// property declarations.
        /// </summary>
        public CameraInfoCommandResult(bool canAddBookmark, bool canCenterOnClick, bool canExecuteBasicPtzOperations, bool canRecordManually, bool canUseDigitalZoom, bool canUseFocusIrisElements, bool canUsePresets, bool canUseSpecificCommands, bool canViewLive, bool canViewPlayback, bool supportFocusElement, bool supportIrisElement)
        {
            this.CanAddBookmark = canAddBookmark;
            this.CanCenterOnClick = canCenterOnClick;
            this.CanExecuteBasicPtzOperations = canExecuteBasicPtzOperations;
            this.CanRecordManually = canRecordManually;
            this.CanUseDigitalZoom = canUseDigitalZoom;
            this.CanUseFocusIrisElements = canUseFocusIrisElements;
            this.CanUsePresets = canUsePresets;
            this.CanUseSpecificCommands = canUseSpecificCommands;
            this.CanViewLive = canViewLive;
            this.CanViewPlayback = canViewPlayback;
            this.SupportFocusElement = supportFocusElement;
            this.SupportIrisElement = supportIrisElement;
        }
    }
}
