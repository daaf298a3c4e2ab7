/*
 * One stream entry of a program map table: a PID and a stream type byte set at construction, plus
 * a descriptor list. Pmt.AddEs adds an ID3 descriptor to this list, and Pmt.GeneratePMTSections
 * writes the list after the entry's five fixed bytes.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Lantedor.Mobile.Interop.Video.HLS.MPEG2
{
    /// <summary>
    ///   Elementary stream referenced by PMT table
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1313:ParameterNamesMustBeginWithLowerCaseLetter", Justification = "Keep old names")]
    internal class PmtEs
    {
        public PmtEs(ushort pId, byte type)
        {
            PId = pId;
            Type = type;
            Descriptors = new List<PsiDescriptor>();
        }

        public List<PsiDescriptor> Descriptors { get; private set; }

        public ushort PId { get; private set; }
        public byte Type { get; private set; }
    }
}
