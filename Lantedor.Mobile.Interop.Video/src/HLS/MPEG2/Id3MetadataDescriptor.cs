using System.Diagnostics.CodeAnalysis;
using Lantedor.Mobile.Common;

namespace Lantedor.Mobile.Interop.Video.HLS.MPEG2
{
    /// <summary>
    /// Id3 Metadata Descriptors define datafields that carry metadata,contain the following fields
    /// HLS header: 16 bits of 1
    /// MetadataApplicationFormatidentifier: 'ID3 '
    /// MetadataFormat: 0xFF
    /// MetadataFormatIdentifier: 'ID3 '
    /// MetadataServiceId: 0x00
    /// DecoderConfigFlags: '000'
    /// DSMCC_flag: 0
    /// Reserved: '1111'
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.NamingRules" , "SA1313:ParameterNamesMustBeginWithLowerCaseLetter" , Justification = "Keep old names")]
    internal class Id3MetadataDescriptor : PsiDescriptor
    {
        /// <summary>
        /// Builds the fixed 13-byte descriptor body: 2 header bytes, two 4-byte identifiers,
        /// format, service id and flags.
        /// </summary>
        public Id3MetadataDescriptor()
        {
            Tag = 0x26;
            Data = new byte[ 0x0D ];
            var writer = new BitWriter( Data );
            // The 16 set bits fill the 2-byte header field.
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
            // 15 is the flag byte with the top three flags clear and the low four reserved bits
            // set.
            writer.Write( 8 , 15 );
            writer.Align();
            // Breaks into an attached debugger if the written size ever differs from the array
            // size.
            if ( writer.DataLength != 13 )
            {
                System.Diagnostics.Debugger.Break();
            }
            // The body is under 256 bytes, so the mask keeps the full length.
            Length = (byte) ( writer.DataLength & 255 );
        }
    }
}
