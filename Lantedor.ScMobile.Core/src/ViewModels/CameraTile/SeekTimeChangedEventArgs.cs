using System;
using Lantedor.ScMobile.Core.Common;

namespace Lantedor.ScMobile.Core.ViewModels.CameraTile
{
    /// <summary>
    /// Carries the new playback seek position, always in UTC.
    /// </summary>
    public class SeekTimeChangedEventArgs : EventArgs
    {
        #region Properties

        public DateTime NewSeekTimeUtc { get; private set; }

        #endregion

        #region Constructors

        public SeekTimeChangedEventArgs(DateTime newSeekTimeUtc)
        {
            NewSeekTimeUtc = newSeekTimeUtc;
        }
        #endregion
    }
}
