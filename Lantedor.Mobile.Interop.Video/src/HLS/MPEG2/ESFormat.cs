/*
 * Pairs a stream category with its codec. Input keeps one of these as the format of the data
 * blocks it queues.
 */
using System.Diagnostics.CodeAnalysis;

namespace Lantedor.Mobile.Interop.Video.HLS.MPEG2
{
    /// <summary>
    /// Elementary Stream Binary format
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.NamingRules" , "SA1313:ParameterNamesMustBeginWithLowerCaseLetter" , Justification = "Keep old names")]
    internal class ESFormat
    {
        public EsFormatCategory Category;
        public Codec Codec;
    }
}
