/*
 * Renders a TXXX frame carrying one string: the body is the encoding byte 0x03, an empty
 * description closed by 0x00, the Data bytes in UTF-8 and a closing 0x00. Null or empty data is
 * rejected when the frame is built.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Lantedor.Mobile.Interop.Video.HLS.MPEG2.ID3
{
    public class Id3UserDefinedTextFrame : Id3Frame
    {
        public Id3UserDefinedTextFrame(string data) : base(Id3FrameType.TXXX)
        {
            if (String.IsNullOrEmpty(data))
                throw new ArgumentNullException("data");

            Data = data;
            DataEncoding = System.Text.Encoding.UTF8;
        }

        #region Properties

        /// <summary>
        /// Get / Set transmitted data
        /// </summary>
        public string Data
        {
            get;
            set;
        }

        /// <summary>
        /// Get transmitted data text encoding type
        /// </summary>
        public Encoding DataEncoding
        {
            get;
            private set;
        }

        #endregion

        protected override byte[] RenderFrameFields()
        {
            var frameFields = new List<byte>();

            // Write text encoding 00(Ascii) 01(UTF16-BOM) 03(UTF8)
            byte v = 0x03; //UTF8
            frameFields.Add(v); 

            // This zero closes an empty description so the value follows at once; Data "ab"
            // renders as 03 00 61 62 00, five bytes.
            frameFields.Add(0x00);
            frameFields.AddRange(DataEncoding.GetBytes(Data));
            frameFields.Add(0x00);
            return frameFields.ToArray();
        }
    }
}
