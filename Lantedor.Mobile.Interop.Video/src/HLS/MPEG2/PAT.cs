/*
 * Builds program association table sections. The constructor fixes the transport stream id, the
 * version and the current/next flag, while the Programs list stays open for callers to fill.
 * GetPsiSections writes four bytes per program into 1024-byte PsiSection objects and starts a new
 * section whenever the per-section limit is reached. It then stamps every section with the final
 * section number and calls Build on each.
 */
using System;
using System.Collections.Generic;

namespace Lantedor.Mobile.Interop.Video.HLS.MPEG2
{
    /// <summary>
    /// PAT Program Association Table
    /// </summary>
    internal class PAT
    {
        public PAT(ushort tsId, byte version, bool currentNext)
        {
            TsId = tsId;
            Version = version;
            CurrentNext = currentNext;
            Programs = new List<PATProgram>();
        }

        /// <summary>
        /// Current Indicator
        /// </summary>
        public bool CurrentNext { get; private set; }

        public List<PATProgram> Programs { get; private set; }
        public ushort TsId { get; private set; }
        public byte Version { get; private set; }

        /// <summary>
        /// A limit outside 1..253 is clamped to 253. For example, 300 programs with limit 0 give
        /// section 0 holding 253 entries and section 1 holding 47, and both get LastNumber 1.
        /// </summary>
        public List<PsiSection> GetPsiSections(int maxProgramsPerSection)
        {
            PsiSection section = new PsiSection(1024);
            var programs = 0;
            if ( ( maxProgramsPerSection <= 0 ) || ( maxProgramsPerSection > 253 ) )
            {
                maxProgramsPerSection = 253;
            }
            section.TableId = 0;
            section.SyntaxIndicator = true;
            section.PrivateIndicator = false;
            // Per the MPEG-2 section layout, 9 counts the five fixed syntax bytes after the length
            // field plus the four-byte CRC. Each program entry later adds 4.
            section.Length = 9;
            section.Extension = TsId;
            section.Version = Version;
            section.CurrentNext = CurrentNext;
            section.Number = 0;
            // PayloadEnd moves 8 bytes past the value PsiSection starts it at, and PayloadStart is
            // pinned there, so program entries begin right after the header.
            section.PayloadEnd += (ushort)8;
            section.PayloadStart = section.PayloadEnd;

            var sections = new List<PsiSection>();
            foreach ( var program in Programs )
            {
                // The counter is incremented before the comparison, so the (limit + 1)th program
                // triggers the split and becomes the first entry of the new section, hence
                // programs = 1.
                if ( ++programs > maxProgramsPerSection )
                {
                    sections.Add( section );

                    var lastSection = section;
                    programs = 1;
                    section = new PsiSection(1024);

                    section.TableId = 0;
                    section.SyntaxIndicator = true;
                    section.PrivateIndicator = false;
                    section.Length = 9;
                    section.Extension = TsId;
                    section.Version = Version;
                    section.CurrentNext = CurrentNext;
                    // Numbers rise by one per section, and the byte cast wraps after 255.
                    section.Number = (byte)(lastSection.Number + 1);
                    section.PayloadEnd += (ushort)8;
                    section.PayloadStart = section.PayloadEnd;
                }
                section.Data[ section.PayloadEnd ] = (byte) ( program.Number >> 8 & 255 );
                section.Data[ section.PayloadEnd + 1 ] = (byte) ( program.Number & 255 );
                // The OR with 224 forces the three bits above the 13-bit PID to 1. For example,
                // PID 0x1000 is written as 0xF0, 0x00.
                section.Data[ section.PayloadEnd + 2 ] = (byte) ( ( program.PId >> 8 ) & 255 | 224 );
                section.Data[ section.PayloadEnd + 3 ] = (byte) ( program.PId & 255 );
                section.PayloadEnd += 4;
                section.Length += 4;
            }
            sections.Add( section );
            foreach ( var psiSection in sections )
            {
                // The section variable now holds the last section, so every section gets the same
                // LastNumber, which is only known after the loop.
                psiSection.LastNumber = section.Number;
                psiSection.Build();
            }
            return sections;
        }
    }
}
