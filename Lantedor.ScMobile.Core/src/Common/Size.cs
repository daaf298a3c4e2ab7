namespace Lantedor.ScMobile.Core.Common
{
    /// <summary>
    /// Size object used to support change of video size
    /// </summary>
    public class Size
    {
        /// <summary>
        /// return an empty size object
        /// </summary>
        public static Size Empty => new Size(0, 0);

        /// <summary>
        /// Get bubble height
        /// </summary>
        public int Height { get; private set; }
        /// <summary>
        /// Get bubble width
        /// </summary>
        public int Width { get; private set; }

        /// <summary>
        /// Constructor of size object.
        /// </summary>
        /// <param name="width">the width</param>
        /// <param name="height">the height</param>
        public Size(int width, int height)
        {
            // Empty builds a new instance on every access, so compare against it with Equals; ==
            // compares references.
            Width = width;
            Height = height;
        }

        /// <summary>
        /// We override equals function to compare the size with the passed object
        /// </summary>
        /// <param name="obj">any object</param>
        /// <returns>true if its a Size and its config is same as current object, else false</returns>
        public override bool Equals(object obj)
        {
            // Comparing GetType means a subclass instance never equals a plain Size, even with the
            // same width and height.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            Size size = (Size)obj;

            return (Width == size.Width) && (Height == size.Height);
        }

        /// <summary>
        /// Override the hashcode function to combine width and height
        /// </summary>
        /// <returns>the hash code of the size</returns>
        public override int GetHashCode()
        {
            // Equal sizes give equal hashes. XOR ignores order: Size(4, 6) and Size(6, 4) both
            // hash to 2 but are not Equal.
            return Width ^ Height;
        }
    }
}
