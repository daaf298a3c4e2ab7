/*
 * Event data telling whether a tile's header is now shown (true) or hidden (false), fixed at
 * construction.
 */
using System;

namespace Lantedor.ScMobile.Android.Core
{
    public class TileHeaderVisibilityChangedEventArgs : EventArgs
    {
        public bool TileHeaderVisible { get; private set; }

        public TileHeaderVisibilityChangedEventArgs(bool tileHeaderVisible)
        {
            TileHeaderVisible = tileHeaderVisible;
        }
    }
}
