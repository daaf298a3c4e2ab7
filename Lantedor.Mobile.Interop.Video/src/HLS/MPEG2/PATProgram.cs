/*
 * An immutable pair of program number and PID. PAT.GetPsiSections writes Number as two big-endian
 * bytes, followed by PId with its top three bits forced to 1.
 */
using System.Diagnostics.CodeAnalysis;

namespace Lantedor.Mobile.Interop.Video.HLS.MPEG2
{
    /// <summary>
    ///   List of programs referenced by PAT table
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.NamingRules" , "SA1313:ParameterNamesMustBeginWithLowerCaseLetter" , Justification = "Keep old names")]
    internal class PATProgram
    {
        public PATProgram(ushort number, ushort pid)
        {
            Number = number;
            PId = pid;
        }

        public ushort Number { get; private set; }
        public ushort PId { get; private set; }
    }
}
