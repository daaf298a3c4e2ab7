using System.Diagnostics.CodeAnalysis;
using Android.OS;

namespace Lantedor.Sollarel.Android.Core.CompatibilityExtensions
{
    /// <summary>
    /// <see cref="global::Android.OS.StatFs" /> extensions
    /// </summary>
    public static class StatFsExtensions
    {
        #region Methods

        /// <summary>
        /// Gets the absolute value of the current value.
        /// </summary>
        /// <param name="statFsInstance"><see cref="global::Android.OS.StatFs" /> instance to extend.</param>
        /// <returns>The absolute value of the free blocks count in the partition.</returns>
        public static long GetCompatAvailableBlocks(this StatFs statFsInstance)
        {
            // AvailableBlocksLong exists only from JellyBeanMr2; older versions use the int
            // property, widened to long.
            return global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.JellyBeanMr2 ? statFsInstance.AvailableBlocksLong : statFsInstance.AvailableBlocks;
        }

        /// <summary>
        /// Gets the absolute value of the current value.
        /// </summary>
        /// <param name="statFsInstance"><see cref="global::Android.OS.StatFs" /> instance to extend.</param>
        /// <returns>The absolute value of the size of the block in bytes in the partition.</returns>
        public static long GetCompatBlockSize(this StatFs statFsInstance)
        {
            // BlockSizeLong is used only from M, although it exists since JellyBeanMr2.
            return global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.M ? statFsInstance.BlockSizeLong : statFsInstance.BlockSize;
        }

        #endregion
    }
}
