/*
 * Attribute that carries a pixel width and height, set once in the constructor. Resolution builds
 * a new Size from them on every read.
 */
using System;

namespace Lantedor.ScMobile.Core.RestCommands
{
    public class PixelsAttribute : Attribute
    {

        public int Width { get; private set; }

        public int Height { get; private set; }

        public Lantedor.ScMobile.Core.Common.Size Resolution { get { return new Common.Size(Width, Height); } }

        public PixelsAttribute(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }
}
