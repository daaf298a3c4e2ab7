using System.Diagnostics.CodeAnalysis;
using Lantedor.Mobile.Common;

namespace Lantedor.Mobile.Interop.Video.HLS.MPEG2
{
    /// <summary>
    /// An Id3 Metadata Pointer Descriptor contains the following fields
    /// HLS Header : 16 bits of 1
    /// MetadataApplicationFormatidentifier : 'ID3'
    /// MetadataFormat : 0xFF
    /// MetadataFormatIdentifier : 'ID3'
    /// MetadataServiceId : 0x00
    /// Flags : 0x1F
    /// ProgramNumber : given program number
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.NamingRules" , "SA1313:ParameterNamesMustBeginWithLowerCaseLetter" , Justification = "Keep old names")]
    internal class Id3MetadataPointerDescriptor : PsiDescriptor
    {
        /// <summary>
        /// Create Id3MetadataPointerDescriptor
        /// </summary>
        /// <param name="programNumber">Program number contained in descriptor</param>
        public Id3MetadataPointerDescriptor(ushort programNumber)
        {
            // Builds the fixed 15-byte body: the 13 bytes of the metadata descriptor layout plus a
            // 2-byte program number.
            Tag = 0x25;
            Data = new byte[ 0x0F ];
            var writer = new BitWriter( Data );
            writer.Write( 16 , 0xFFFF );
            writer.Write( 8 , 73 );
            writer.Write( 8 , 68 );
            writer.Write( 8 , 51 );
            writer.Write( 8 , 32 );
            writer.Write( 8 , 255 );
            writer.Write( 8 , 73 );
            writer.Write( 8 , 68 );
            writer.Write( 8 , 51 );
            writer.Write( 8 , 32 );
            writer.Write( 8 , 0 );
            // 31 here versus 15 in the metadata descriptor differs only in the fifth bit.
            writer.Write( 8 , 31 );
            // Program number is written big-endian; for 0x0102 the bytes are 0x01 then 0x02.
            writer.Write( 8 , (byte) ( programNumber >> 8 & 255 ) );
            writer.Write( 8 , (byte) ( programNumber & 255 ) );
            writer.Align();
            // Breaks into an attached debugger if the layout ever stops matching the 15-byte
            // array.
            if ( writer.DataLength != 15 )
            {
                System.Diagnostics.Debugger.Break();
            }
            // 15 fits in a byte, so the mask changes nothing.
            Length = (byte) ( writer.DataLength & 255 );
        }
    }
}
