namespace Lantedor.Mobile.Interop.Video.HLS.MPEG2
{
    /// <summary>
    /// PSI section (PAT, PMT...): an 8-byte section header, the table payload written by the
    /// caller from offset 8, and a CRC-32/MPEG-2 when the syntax indicator is set.
    /// </summary>
    internal class PsiSection
    {
        public PsiSection(int size)
        {
            Data = new byte[size];
        }

        public byte[] Data { get; private set; }
        public byte TableId { get; set; }
        public bool SyntaxIndicator { get; set; }
        public bool PrivateIndicator { get; set; }

        /// <summary>
        /// Section length field: bytes that follow the length field, CRC included.
        /// </summary>
        public int Length { get; set; }
        public ushort Extension { get; set; }
        public byte Version { get; set; }
        public bool CurrentNext { get; set; }
        public byte Number { get; set; }
        public byte LastNumber { get; set; }
        public int PayloadStart { get; set; }

        /// <summary>
        /// End of the payload in Data; the CRC is written there.
        /// </summary>
        public int PayloadEnd { get; set; }

        /// <summary>
        /// Writes the section header and, with the syntax indicator, the CRC after the payload.
        /// </summary>
        public void Build()
        {
            Data[0] = TableId;
            Data[1] = (byte)((SyntaxIndicator ? 0x80 : 0) | (PrivateIndicator ? 0x40 : 0) | 0x30 | ((Length >> 8) & 0x0f));
            Data[2] = (byte)(Length & 0xff);
            Data[3] = (byte)(Extension >> 8);
            Data[4] = (byte)(Extension & 0xff);
            Data[5] = (byte)(0xc0 | ((Version & 0x1f) << 1) | (CurrentNext ? 1 : 0));
            Data[6] = Number;
            Data[7] = LastNumber;
            if (!SyntaxIndicator)
            {
                return;
            }
            uint crc = 0xffffffff;
            for (int i = 0; i < PayloadEnd; i++)
            {
                crc ^= (uint)Data[i] << 24;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x80000000) != 0 ? (crc << 1) ^ 0x04c11db7 : crc << 1;
                }
            }
            Data[PayloadEnd] = (byte)(crc >> 24);
            Data[PayloadEnd + 1] = (byte)(crc >> 16);
            Data[PayloadEnd + 2] = (byte)(crc >> 8);
            Data[PayloadEnd + 3] = (byte)crc;
        }
    }
}
