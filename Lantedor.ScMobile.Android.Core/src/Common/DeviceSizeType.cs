namespace Lantedor.ScMobile.Android.Core.Common
{
    /// <summary>
    /// The two device size types we support.
    /// </summary>
    public enum DeviceSizeType
    {
        /// <summary>Phone-sized device.</summary>
        Phone = 0,

        /// <summary>Tablet-sized device.</summary>
        Tablet = 1
    }
}
