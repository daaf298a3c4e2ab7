namespace Lantedor.Sollarel.Android.Core
{
    using System;

    /// <summary>
    /// Represents the EventArgs of the TileHeaderVisibilityChanged common event fire for any view.
    /// </summary>
    public class TileHeaderVisibilityChangedEventArgs : EventArgs
    {
        public bool TileHeaderVisible
        {
            get;
            private set;
        }

        /// <summary>
        /// This reports whether the tile header is now visible. The value is fixed at construction.
        /// </summary>
        public TileHeaderVisibilityChangedEventArgs(bool tileHeaderVisible)
        {
            this.TileHeaderVisible = tileHeaderVisible;
        }

    }
}
