using System;

namespace Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile
{
    /// <summary>
    /// Additional buffering progress event argument that contains the current progress
    /// </summary>
    public class BufferingProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the current buffering progress
        /// </summary>
        public int Progress { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="progress">The current buffering progress.</param>
        public BufferingProgressEventArgs(int progress)
        {
            // The value is stored as given; no range is enforced here.
            Progress = progress;
        }
    }
}
