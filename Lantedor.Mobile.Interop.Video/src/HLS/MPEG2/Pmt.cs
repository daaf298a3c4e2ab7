/*
 * Builds program map table sections for one program. AddEs registers elementary streams and
 * attaches an Id3MetadataDescriptor to ID3 streams. GeneratePMTSections writes, in order, the PCR
 * PID, the program-level descriptors and their total length, then each stream entry (type, PID,
 * info length and descriptors), opening a new 1024-byte section when a size limit would be
 * crossed. It finally sets LastNumber to the last section's number on every section and calls
 * Build on each. Descriptors and ElementaryStreams must be filled before generation; the
 * constructor fixes the remaining fields.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Lantedor.Mobile.Interop.Video.HLS.MPEG2
{
    /// <summary>
    /// PMT PROGRAM MAP TABLE
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1313:ParameterNamesMustBeginWithLowerCaseLetter", Justification = "Keep old names")]
    internal class Pmt
    {
        public Pmt(ushort programNumber, byte version, bool currentNext, ushort pcrPId)
        {
            ProgramNumber = programNumber;
            Version = version;
            CurrentNext = currentNext;
            PcrPId = pcrPId;
            Descriptors = new List<PsiDescriptor>();
            ElementaryStreams = new List<PmtEs>();
        }

        public bool CurrentNext { get; private set; }
        public List<PsiDescriptor> Descriptors { get; private set; }
        public List<PmtEs> ElementaryStreams { get; private set; }
        public ushort PcrPId { get; private set; }
        public ushort ProgramNumber { get; private set; }
        public byte Version { get; private set; }

        /// <summary>
        /// Add elementary stream to PMT descriptor
        /// </summary>
        /// <param name="codec">ES codec</param>
        /// <param name="type">ES type</param>
        /// <param name="pid">ES pid</param>
        /// <returns>ES descriptor</returns>
        public PmtEs AddEs(Codec codec, byte type, ushort pid)
        {
            // Only Codec.ID3 gets a descriptor; streams with any other codec carry an empty
            // descriptor list.
            PmtEs es = new PmtEs( pid, type );
            if (codec == Codec.ID3)
            {
                es.Descriptors.Add(new Id3MetadataDescriptor());
            }
            ElementaryStreams.Add( es );
            return es;
        }

        /// <summary>
        /// Generate PSI sections from descriptor
        /// </summary>
        /// <returns>List of sections</returns>
        public List<PsiSection> GeneratePMTSections()
        {
            const ushort MaxPayloadSize = 1024;
            const ushort SectionHeaderSize = 12;
            // 1024 - 12 - 4 = 1008 bytes, which is the largest stream entry that is worth moving
            // into a fresh section.
            const ushort MaxSectionPayloadSize = MaxPayloadSize - SectionHeaderSize - 4;

            PsiSection section = new PsiSection(1024);
            section.TableId = 2;
            section.SyntaxIndicator = true;
            section.PrivateIndicator = false;
            // 13 is the 9 bytes of a PAT-style section plus 2 for the PCR PID and 2 for the
            // program info length.
            section.Length = 13;
            section.Extension = ProgramNumber;
            section.Version = Version;
            section.CurrentNext = CurrentNext;
            section.Number = 0;
            // Data[8..11] are written by fixed index while descriptors start at PayloadEnd, so the
            // code relies on PayloadEnd starting at 0 and landing on 12 here. PayloadStart = 8
            // keeps the PCR and length fields inside the payload.
            section.PayloadEnd += SectionHeaderSize;
            section.PayloadStart = 8;
            // The OR with 224 sets the three reserved bits above the 13-bit PCR PID.
            section.Data[ 8 ] = (byte)( ( ( PcrPId >> 8 ) ) | 224 );
            section.Data[ 9 ] = (byte)( PcrPId & 255 );

            var sections = new List<PsiSection>();
            foreach ( var descriptor in Descriptors )
            {
                // A program descriptor that would end past byte 1018 closes the current section.
                // That section's program info length is written before it is stored, and the
                // descriptor goes into a new one.
                if ( ( section.PayloadEnd + descriptor.Length ) > ( MaxPayloadSize - 6 ) )
                {
                    var esInfoLength = (ushort)( ( section.PayloadEnd ) - SectionHeaderSize );
                    // The OR with 240 sets the four reserved bits above the 12-bit length.
                    section.Data[ 10 ] = (byte)( ( ( esInfoLength >> 8 ) ) | 240 );
                    section.Data[ 11 ] = (byte)( esInfoLength & 255 );
                    sections.Add( section );

                    var lastSection = section;
                    section = new PsiSection(1024);
                    section.TableId = 2;
                    section.SyntaxIndicator = true;
                    section.PrivateIndicator = false;
                    section.Length = 13;
                    section.Extension = ProgramNumber;
                    section.Version = Version;
                    section.CurrentNext = CurrentNext;
                    section.Number = (byte)( lastSection.Number + 1 );
                    section.PayloadEnd += SectionHeaderSize;
                    section.PayloadStart = 8;
                    section.Data[ 8 ] = (byte)( ( ( PcrPId >> 8 ) ) | 224 );
                    section.Data[ 9 ] = (byte)( PcrPId & 255 );
                }
                section.Data[ section.PayloadEnd ] = descriptor.Tag;
                section.Data[ section.PayloadEnd + 1 ] = descriptor.Length;
                System.Array.Copy( descriptor.Data , 0 , section.Data , section.PayloadEnd + 2 , descriptor.Length );
                section.PayloadEnd += (ushort)( descriptor.Length + 2 );
                section.Length += (ushort)( descriptor.Length + 2 );
            }
            // The cast keeps the full 16-bit length.
            ushort programInfoLength = (ushort)( ( section.PayloadEnd ) - SectionHeaderSize );
            section.Data[ 10 ] = (byte)( ( ( ( programInfoLength >> 8 ) ) ) | 240 );
            section.Data[ 11 ] = (byte)( programInfoLength & 255 );
            foreach ( PmtEs es in ElementaryStreams )
            {
                int nextOffset = section.PayloadEnd;
                // Every stream entry starts with 5 fixed bytes: the type, two PID bytes and two
                // info length bytes.
                int nextEsLength = 5;
                int nextEsDescriptors = 0;
                foreach ( PsiDescriptor descriptor in es.Descriptors )
                {
                    // This pre-pass counts how many descriptors fit. A descriptor is counted while
                    // the bytes before it stay within byte 1020; the loop breaks at the first one
                    // that starts beyond that.
                    if ( ( nextOffset + nextEsLength ) > ( MaxPayloadSize - 4 ) )
                    {
                        break;
                    }
                    nextEsLength += ( descriptor.Length + 2 );
                    nextEsDescriptors++;
                }
                // A new section opens only when three things hold: some descriptors would not fit;
                // the current section already holds more than its 12 header bytes; and the whole
                // entry fits in an empty section (at most 1008 bytes). An entry larger than 1008
                // is therefore written into the current section.
                if ( ( nextEsDescriptors < es.Descriptors.Count ) &&
                    ( nextOffset != 12 ) &&
                    ( nextEsLength <= MaxSectionPayloadSize ) )
                {
                    sections.Add( section );

                    var lastSection = section;
                    section = new PsiSection(1024);
                    section.TableId = 2;
                    section.SyntaxIndicator = true;
                    section.PrivateIndicator = false;
                    section.Length = 13;
                    section.Extension = ProgramNumber;
                    section.Version = Version;
                    section.CurrentNext = CurrentNext;
                    section.Number = (byte)( lastSection.Number + 1 );
                    section.PayloadEnd += SectionHeaderSize;
                    section.PayloadStart = 8;
                    section.Data[ 8 ] = (byte)( ( ( PcrPId >> 8 ) ) | 224 );
                    section.Data[ 9 ] = (byte)( PcrPId & 255 );
                    // A continuation section carries a program info length of 0 (0xF0, 0x00), so
                    // program descriptors appear only in earlier sections.
                    section.Data[ 10 ] = 240;
                    section.Data[ 11 ] = 0;
                    nextOffset = section.PayloadEnd;
                }
                // nextOffset is either the old PayloadEnd or 12 in a freshly opened section.
                section.Data[ nextOffset ] = es.Type;
                section.Data[ nextOffset + 1 ] = (byte)( ( ( es.PId >> 8 ) ) | 224 );
                section.Data[ nextOffset + 2 ] = (byte)( es.PId & 255 );
                section.PayloadEnd += 5;
                section.Length += 5;

                nextEsDescriptors = 0;
                foreach ( PsiDescriptor descriptor in es.Descriptors )
                {
                    // Descriptors that would end past byte 1018 are not written, and the loop
                    // stops there.
                    if ( ( section.PayloadEnd + descriptor.Length ) > ( MaxPayloadSize - 6 ) )
                    {
                        break;
                    }
                    section.Data[ section.PayloadEnd ] = descriptor.Tag;
                    section.Data[ section.PayloadEnd + 1 ] = descriptor.Length;
                    System.Array.Copy( descriptor.Data , 0 , section.Data , section.PayloadEnd + 2 , descriptor.Length );
                    section.PayloadEnd += ( descriptor.Length + 2 );
                    section.Length += (byte)( descriptor.Length + 2 );

                    nextEsDescriptors++;
                }
                if ( nextEsDescriptors != es.Descriptors.Count )
                {
                    System.Diagnostics.Debugger.Break();
                }
                // The info length counts only the descriptor bytes after the 5 fixed bytes. For
                // example, an ID3 stream with one 13-byte descriptor spans 5 + 15 bytes, so 15 is
                // written as 0xF0, 0x0F.
                nextEsLength = ( section.PayloadEnd - nextOffset - 5 );
                section.Data[ nextOffset + 3 ] = (byte)( ( ( nextEsLength >> 8 ) ) | 240 );
                section.Data[ nextOffset + 4 ] = (byte)( nextEsLength & 255 );
            }
            sections.Add( section );
            foreach ( var psiSection in sections )
            {
                // LastNumber comes from the final section, so it is the same on every section.
                psiSection.LastNumber = section.Number;
                psiSection.Build();
            }
            return sections;
        }
    }
}
