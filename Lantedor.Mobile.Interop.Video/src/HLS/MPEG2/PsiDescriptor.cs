using System.Diagnostics.CodeAnalysis;

namespace Lantedor.Mobile.Interop.Video.HLS.MPEG2
{
    /// <summary>
    /// Base for all PSI descriptor types
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.NamingRules" , "SA1310:FieldNamesMustNotContainUnderscore" , Justification = "Keep old names")]
    internal class PsiDescriptor
    {
        /// <summary>
        /// Binary data for descriptor
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// Data length in bytes
        /// </summary>
        public byte Length { get; set; }

        /// <summary>
        /// Descriptor tag
        /// </summary>
        public byte Tag { get; set; }
    }
}
