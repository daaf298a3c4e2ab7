/*
 * Holds the fixed ID3 descriptor field values as constants and byte arrays. BuildData is empty, so
 * the Tag, Data and Length inherited from PsiDescriptor stay unset on this type. The two
 * identifier arrays hold the same four byte values that Id3MetadataDescriptor writes in decimal as
 * 73, 68, 51 and 32.
 */
using System.Diagnostics.CodeAnalysis;

namespace Lantedor.Mobile.Interop.Video.HLS.MPEG2
{
    /// <summary>
    /// Base class for ID3 metadata descriptors form ISO/IEC 13818-1
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.NamingRules" , "SA1310:FieldNamesMustNotContainUnderscore" , Justification = "Keep old names")]
    internal class Id3MetadataDescriptorBase : PsiDescriptor
    {
        public const byte MetadataFormat = 0xFF;
        public const byte MetadataServiceId = 0;
        public const byte Reserved = 31;

        public readonly byte[] MetadataApplicationFormat = { 0xFF , 0xFF };
        public readonly byte[] MetadataApplicationFormatIdentifier = { 0x49, 0x44, 0x33, 0x20 };
        public readonly byte[] MetadataFormatIdentifier = { 0x49, 0x44, 0x33, 0x20 };

        protected void BuildData()
        {
        }
    }
}
