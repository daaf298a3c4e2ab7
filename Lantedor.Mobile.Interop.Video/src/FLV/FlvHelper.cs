using System;

namespace Lantedor.Mobile.Interop.Video.FLV
{
    /// <summary>
    /// Big-endian byte writers for FLV tags and AMF0 values.
    /// </summary>
    static class FlvHelper
    {
        public static void BytesFromDoubleBE(byte[] buffer, double value)
        {
            // Sends the raw IEEE 754 bit pattern, so the double goes out big-endian as AMF0
            // requires.
            BytesFromUInt64BE(buffer, 8, (ulong)BitConverter.DoubleToInt64Bits(value));
        }

        public static void BytesFromUInt16BE(byte[] buffer, ushort value)
        {
            BytesFromUInt64BE(buffer, 2, value);
        }

        public static void BytesFromUInt24BE(byte[] buffer, uint value)
        {
            BytesFromUInt64BE(buffer, 3, value);
        }

        public static void BytesFromUInt32BE(byte[] buffer, uint value)
        {
            BytesFromUInt64BE(buffer, 4, value);
        }

        /// <summary>
        /// Writes the low count bytes of value into buffer[0..count), most significant first, and
        /// drops any higher bytes. For example, count 3 and value 0x123456 give 12 34 56.
        /// </summary>
        private static void BytesFromUInt64BE(byte[] buffer, int count, ulong value)
        {
            for (int i = count - 1; i >= 0; i--)
            {
                buffer[i] = (byte)value;
                value >>= 8;
            }
        }
    }
}
