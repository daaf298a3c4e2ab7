using System.Text;

namespace Lantedor.Mobile.Interop.Video.HLS.MPEG2.ID3
{
    /// <summary>
    /// Predefined well known Id3 frame types
    /// </summary>
    public class Id3FrameType
    {
        #region Public Static fields
        /// <summary>
        /// User Defined Text information frame
        /// </summary>
        public readonly static byte[] TXXX = Encoding.UTF8.GetBytes("TXXX");
        #endregion
    }
}
