/*
 * Turns H.264 video and ID3 metadata blocks into MPEG-2 transport stream packets and hands them
 * out in batches through the NewTsPacketAvailable event. Callers register inputs with AddStream,
 * which gives each input a PID and picks the video input that carries the clock. They then queue
 * blocks on each input's Fifo and call OnData, which turns queued blocks into PES packets
 * (ESToPES, PESHeader). OnData then fills a batch that starts with a fresh PAT and PMT (GetPAT,
 * GetPMT, WritePSISection, PESToTS), followed by transport packets cut from whichever stream's
 * buffered data is earliest (TsNew). TSDate spreads the batch evenly over the clock stream's
 * buffered duration, stamps PCR values and raises the event; timestamps stay in microseconds until
 * they are scaled to 90 kHz in headers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Lantedor.Diagnostics.Logging;
using Lantedor.Mobile.Common;


namespace Lantedor.Mobile.Interop.Video.HLS.MPEG2
{
    /// <summary>
    /// Multiplex video and data into a mpeg-ts data block packets.
    /// </summary>
    internal class Mpeg2TsMuxer : IDisposable
    {
        /// <summary>
        /// Minimum spacing, in the same microsecond units as Dts, between two emitted PCR values:
        /// 70000 is 70 ms. It also feeds the extra packet allowance added to packetCount in OnData.
        /// </summary>
        private const int PcrDelay = 70000;
        private const Boolean m_useKeyFrames = true;

        /// <summary>
        /// Stream state for the PMT PID (0x42, set in the constructor); its ContinuityCounter
        /// advances each time GetPMT is cut into packets.
        /// </summary>
        private readonly PmtTsStream m_pmt;

        /// <summary>
        /// Registered inputs in AddStream order; this order sets the PMT entry order, and on equal
        /// PesDts the scheduler in OnData picks the lower index.
        /// </summary>
        private List<Input> m_inputs = new List<Input>();
        /// <summary>
        /// Set to 1 in the constructor: the single program listed in the PAT and described by the
        /// PMT.
        /// </summary>
        private readonly ushort m_pmtProgramNumber;

        /// <summary>
        /// Frames per second used to give a video block a duration when its Dts gap is too small;
        /// re-measured in OnData about every ten seconds.
        /// </summary>
        private int m_fps = 15;

        /// <summary>
        /// Next PID that AllocatePID hands out; it starts two past the PMT PID, so the first input
        /// gets 0x44.
        /// </summary>
        private ushort m_freePid;

        /// <summary>
        /// Time in microseconds of the last PCR placed in a packet; 0 means none yet, which lets
        /// the first clock-stream packet carry one.
        /// </summary>
        private long m_lastPcrEmitted;

        /// <summary>
        /// Continuity state for PID 0, on which GetPAT's packets are sent.
        /// </summary>
        private PatTsStream m_pat;

        /// <summary>
        /// Random 5-bit PAT version chosen at construction.
        /// </summary>
        private int m_patVersionNumber;

        /// <summary>
        /// Offset in microseconds subtracted from a packet's slot time when its PCR is written in
        /// TSDate; TSSchedule also uses two thirds of it as the lag a packet may have behind its
        /// slot.
        /// </summary>
        public int DtsDelay;
        /// <summary>
        /// PID written into the PMT as the PCR PID. 0x1FFF, the MPEG-TS null PID, means no clock
        /// stream has been chosen yet, and OnData does nothing while it holds.
        /// </summary>
        private ushort m_pcrId;
        /// <summary>
        /// Input whose stream carries the PCR; OnData handles it first and bounds every other
        /// stream by its buffered end time.
        /// </summary>
        private Input m_pcrInput;
        /// <summary>
        /// 5-bit PMT version; it starts random and AddStream advances it modulo 32 for each new
        /// input.
        /// </summary>
        private byte m_pmtVersionNumber;

        /** @brief Ts_id number. repeated, used as an extra check that the PAT hasnt changed. */
        private readonly int m_tsId;

        /// <summary>
        /// Set by Dispose; afterwards OnData returns at once because the logger and stopwatch have
        /// been released.
        /// </summary>
        private bool m_disposed;

        private ILogger m_logger;


        public delegate void NewTsPacketAvailableEventHandler(HlsTsFrame tsPackets);

        /// <summary>
        /// Subscribers are called synchronously from TSDate, inside OnData, with one batch of
        /// transport packets each time.
        /// </summary>
        public event NewTsPacketAvailableEventHandler NewTsPacketAvailable;


        /// <summary>
        /// Dts of the last video block, used to derive the next video block's duration.
        /// </summary>
        private long m_previousDts;
        /// <summary>
        /// Stopwatch and frame counter together form the frame-rate measurement window in OnData;
        /// the count restarts at 0 after each update.
        /// </summary>
        private Stopwatch m_timeInterval = new Stopwatch();
        private int    m_framesCount;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="fps">Starting frame rate (15 when not given); the muxer measures it from the frames.</param>
        public Mpeg2TsMuxer(int fps = 15)
        {
            m_fps = fps;

            m_logger = GlobalLogManager.CreateInstanceLogger(this);

            // Seeded from the clock so each muxer starts with its own PAT version, transport
            // stream id and PMT version; the & 0x1f masks keep versions within 5 bits and & 0xffff
            // keeps the id within 16 bits.
            var rng = new Random((int)DateTime.Now.Ticks);

            m_pat = new PatTsStream();

            m_patVersionNumber = rng.Next() & 0x1f;

            // PID 0 is where a demuxer looks for the PAT.
            m_pat.PId = 0;
            m_pat.ContinuityCounter = 0;
            m_pat.Discontinuity = false;

            m_tsId = rng.Next() & 0xffff;

            m_pmtVersionNumber = (byte)(rng.Next() & 0x1f);

            m_pmt = new PmtTsStream();

            m_pmt.ContinuityCounter = 0;
            m_pmt.Discontinuity = false;

            m_pmtProgramNumber = 1;

            m_pmt.PId = 0x42;

            // Recorded on the PAT stream object; GetPAT builds its program list from
            // m_pmtProgramNumber and m_pmt.PId directly.
            m_pat.AssociatedPmts.Add(m_pmt.PId);

            // Skips 0x43, so elementary PIDs start at 0x44.
            m_freePid = (ushort)(m_pmt.PId + 2);

            // Sentinel meaning no clock stream until AddStream adds a video input.
            m_pcrId = 0x1FFF;

        }

        ~Mpeg2TsMuxer()
        {
        	// disposing is false here, so only the stopwatch and field state are released, not the
        	// logger.
        	Dispose (false);

        }

        /// <summary>
        /// Runs once; later calls do nothing. The logger is disposed only when called from
        /// Dispose(), but both paths stop the stopwatch and null both fields, so OnData and
        /// TraceDebug must not do work afterwards.
        /// </summary>
        public void Dispose (bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    if (m_logger != null)
                        m_logger.Dispose();
                }

                if (m_timeInterval !=null)
				{
					m_timeInterval.Stop();
					m_timeInterval = null;
				}

                m_logger = null;
                m_disposed = true;

            }
        }
        public void Dispose()
        {
            Dispose(true);
            //tell the Garbage Collector not to finalize since Dispose() has already been done
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Takes one block from the clock input and at most one block from each other input whose
        /// buffered data ends before the clock stream's, and turns them into PES packets. It then
        /// emits one batch of transport packets that covers the clock stream's buffered window. The
        /// clock input's Fifo must hold a block, because Queue.Dequeue throws on an empty queue;
        /// other inputs are skipped when they are empty.
        /// </summary>
        public void OnData()
        {
            // Without a clock stream there is no window to schedule against.
            if (m_pcrId == 0x1FFF)
                return;

            if (m_disposed)
                return;

            var pcrStream = m_pcrInput.TsStream;

            // Index -1 stands for the clock input, so it is dequeued first and its PesDts and
            // PesLength are current before other streams are compared with it; the loop skips it
            // when it reappears in m_inputs.
            for (int index = -1; index < m_inputs.Count; index++)
            {
                Input input;

                if (index == -1)
                {
                    input = m_pcrInput;
                }
                else
                {
                    if (m_inputs[index] ==m_pcrInput)
                        continue;

                    if (m_inputs[index].Fifo.Count == 0)
                        continue;

                    input = m_inputs[index];
                }

                var inputStream = input.TsStream;

                // A non-clock block is taken only while its stream's buffered end (PesDts +
                // PesLength) is before the clock stream's. Example: clock at 1,000,000 + 66,666
                // and metadata at 1,050,000 + 2,000 gives 1,052,000 < 1,066,666, so the block is
                // taken.
                if (inputStream == pcrStream || inputStream.PesDts + inputStream.PesLength < pcrStream.PesDts + pcrStream.PesLength)
                {
                    var data = input.Fifo.Dequeue();

                    // Frame-rate measurement and duration derivation apply to video blocks only;
                    // metadata blocks get a fixed duration of 2000 µs.
                    if (input.ESFormat.Category != EsFormatCategory.Spu)
                    {
                        // The first counted frame restarts the stopwatch for a new window.
                        if (m_framesCount == 0)
                        {
                            m_timeInterval.Reset();
                            m_timeInterval.Start();
                            m_framesCount = 1;
                        }
                        else
                        {
                            m_framesCount++;
                            if (m_timeInterval.ElapsedMilliseconds > 10000)
                            {
                                m_timeInterval.Stop();
                                // Example: 151 frames counted over 10,050 ms gives 151 * 1000 /
                                // 10050 = 15 fps.
                                m_fps = (int)(m_framesCount * 1000 / m_timeInterval.ElapsedMilliseconds);
                                /*
                                 * Never let the frame rate drop to zero;
                                 * the data packet length then becomes
                                 * one second.
                                 * */
                                if (m_fps == 0)
                                    m_fps = 1;
                                TraceDebug("Update fps " + m_fps);
                                m_framesCount = 0;
                            }
                        }

                        // Duration is the gap since the previous video Dts; a gap of 15,000 µs or
                        // less is replaced by one frame period, for example 1,000,000 / 15 =
                        // 66,666 µs at 15 fps.
                        data.Length = data.Dts - m_previousDts;

                        if (data.Length <= 15000)
                            data.Length = 1000000 / m_fps;

                        // Stored after use, so the next block measures its gap from this one.
                        m_previousDts = data.Dts;
                    }
                    else
                    {
                        data.Length = 2000;
                    }

                    TraceDebug("data received size " + data.Buffer.Length);

                    // Drops the block and empties this stream's buffered PES data in three cases:
                    // the block is more than 10 s (10,000,000 µs) past the clock stream's buffered
                    // end, it is earlier than this stream's current PesDts, or it is video more
                    // than 10 s past its own stream's end. Example: clock at 1,000,000 + 66,666
                    // and data.Dts 12,000,000 gives 2,000,000 > 1,066,666, so the block is
                    // dropped.
                    if (pcrStream.PesDts > 0 && data.Dts - 10000000 > pcrStream.PesDts + pcrStream.PesLength
                        || data.Dts < inputStream.PesDts || inputStream.PesDts > 0 && input.ESFormat.Category != EsFormatCategory.Spu && data.Dts - 10000000 > inputStream.PesDts + inputStream.PesLength)
                    {
                        /*
                         * This packet has come so late that it will be in the past by the time it is played: flush every packets that are late
                         */
                        TraceDebug(String.Format("packet with too strange dts. dts={0}, old={1}, pcr={2}", data.Dts, inputStream.PesDts, pcrStream.PesDts));

                        // Setting PesDts back to 0 marks the stream empty for the scheduling loop
                        // below, which skips streams whose PesDts is 0.
                        inputStream.PesDatas.Clear();
                        inputStream.PesDts = 0;
                        inputStream.PesUsed = 0;
                        inputStream.PesLength = 0;
                        // A video reset also empties the clock stream; for the clock input this is
                        // the same stream.
                        if (input.ESFormat.Category != EsFormatCategory.Spu)
                        {
                            pcrStream.PesDatas.Clear();
                            pcrStream.PesDts = 0;
                            pcrStream.PesUsed = 0;
                            pcrStream.PesLength = 0;
                        }

                    }
                    else
                    {
                        // Zero for both lets ESToPES use the default PES size and lets PESHeader
                        // choose the header length from the timestamp flags.
                        int headerSize = 0, maxPesSize = 0;
                        bool dataAlignment = false;

                        // ID3 metadata is flagged as aligned, which also makes PESHeader write a
                        // PTS for it.
                        if (input.ESFormat.Category == EsFormatCategory.Spu && input.ESFormat.Codec == Codec.ID3)
                        {
                            dataAlignment = true;
                        }

                        // Buffered duration grows by the block's duration. PesDts is set only when
                        // the stream was empty, so it stays the start of the oldest buffered data.
                        inputStream.PesLength += data.Length;

                        if (inputStream.PesDts == 0)
                            inputStream.PesDts = data.Dts;

                        IEnumerable<DataBlock> packets = ESToPES(data, input.ESFormat, inputStream.StreamId, dataAlignment, headerSize, maxPesSize);

                        foreach (var packet in packets)
                        {
                            inputStream.PesDatas.Enqueue(packet);
                        }

                        if (inputStream == pcrStream)
                        {
                            if (m_useKeyFrames && data.Flags.HasFlag(DataBlockFlags.TypeI) && !data.Flags.HasFlag(DataBlockFlags.NoKeyFrame) && inputStream.PesLength > 400000)
                            {
                                inputStream.KeyFrame = true;
                            }
                        }
                    }
                }

            }

            {
                // Snapshot of the clock window: packets are scheduled up to pcrDts + pcrLength,
                // while TsNew keeps moving the live PesDts forward.
                long pcrDts = pcrStream.PesDts;
                {
                    long pcrLength = pcrStream.PesLength;
                    pcrStream.KeyFrame = false;

                    /* Count the number of packet we have available */
                    long packetCount = 0;

                    {

                        // Estimates how many transport packets the batch will hold, so that PCR
                        // times can be interpolated by packet index. Each queued PES block counts
                        // ceil(bytes / MaxPayloadSize). A block that reaches past the clock window
                        // counts only its bytes inside the window, and the scan of that stream
                        // stops at the first block that starts after the window.
                        for (int index = 0; index < m_inputs.Count; index++)
                        {
                            var stream = m_inputs[index].TsStream;

                            foreach (var packet in stream.PesDatas)
                            {
                                long length = packet.Buffer.Length;

                                if (packet.Dts + packet.Length > pcrStream.PesDts + pcrStream.PesLength)
                                {
                                    long remainingDuration = pcrStream.PesDts + pcrStream.PesLength - packet.Dts;

                                    if (remainingDuration < 0)
                                        break;

                                    // Example: 3000 bytes lasting 60,000 µs with 20,000 µs left in
                                    // the window count as 3000 * 20000 / 60000 = 1000 bytes.
                                    length = packet.Buffer.Length * remainingDuration / packet.Length;

                                }

                                packetCount += (length + TSPacket.MaxPayloadSize - 1) / TSPacket.MaxPayloadSize;
                            }
                        }
                        // Adds a small allowance that grows with the window length; for pcrLength
                        // 1,000,000 this is 8 * 1000000 / 70000 = 114, and (114 + 175) / 176 = 1
                        // packet.
                        packetCount += (8 * pcrLength / PcrDelay + 176 - 1) / 176;

                        {
                            // Each batch opens with a fresh PAT and PMT, so the tables describing
                            // its PIDs travel with it.
                            Queue<DataBlock> newList = new Queue<DataBlock>();
                            {
                                var pat = GetPAT();

                                foreach (var item in pat)
                                {
                                    newList.Enqueue(item);
                                }

                                var pmt = GetPMT();

                                foreach (var item in pmt)
                                {
                                    newList.Enqueue(item);
                                }

                                int packetIndex = 0;

                                // The PSI packets are part of the batch, so they also count toward
                                // the interpolation denominator.
                                packetCount += newList.Count;

                                bool isKeyFrame = false;
                        {
                            // Each pass emits one packet from the stream with the smallest
                            // non-zero PesDts, so streams interleave in time order. The loop ends
                            // when every stream is empty or the earliest data starts after the
                            // clock window.
                            while (true)
                            {
                                int earliestInputIndex = -1;
                                {
                                    long earliestDts = 0;

                                    for (int inputIndex = 0; inputIndex < m_inputs.Count; inputIndex++)
                                    {
                                        var inputStream = m_inputs[inputIndex].TsStream;

                                        if (inputStream.PesDts != 0)
                                        {
                                            if (earliestInputIndex == -1 || inputStream.PesDts < earliestDts)
                                            {
                                                earliestInputIndex = inputIndex;
                                                earliestDts = inputStream.PesDts;
                                            }
                                        }

                                    }
                                    if (earliestInputIndex == -1 || earliestDts > pcrDts + pcrLength)
                                        break;

                                    var stream = m_inputs[earliestInputIndex].TsStream;
                                    TraceDebug("streamIndex=" + earliestInputIndex + " PES data count " + stream.PesDatas.Count + " packetCount " + packetCount + " pcrLength " + pcrLength);


                                    bool pcr = false;
                                    // Interpolated time of this packet within the window. Example:
                                    // pcrDts 1,000,000, pcrLength 66,666, packetCount 40 and
                                    // packetIndex 10 give 1,000,000 + 666,660 / 40 = 1,016,666.
                                    var possiblePcr = pcrDts + packetIndex * pcrLength / packetCount;
                                    var sendPcr = m_lastPcrEmitted + PcrDelay;

                                    TraceDebug("Possible PCR " + possiblePcr + "  NextPCR " + sendPcr);

                                    if (stream == pcrStream)
                                    {

                                        // A PCR goes only on clock-stream packets: either at least
                                        // PcrDelay after the previous one, or on the first such
                                        // packet ever emitted.
                                        if (possiblePcr >= sendPcr || (m_lastPcrEmitted == 0))
                                        {
                                            TraceDebug("PCR is true ");
                                            pcr = true;
                                            m_lastPcrEmitted = pcrDts + packetIndex * pcrLength / packetCount;
                                        }
                                    }

                                    // TsNew consumes bytes from the head PES block and advances
                                    // PesDts, which can change which stream is earliest on the
                                    // next pass.
                                    var tsPacket = TsNew(stream, pcr);

                                    packetIndex++;

                                    if (!isKeyFrame)
                                        isKeyFrame = tsPacket.Flags.HasFlag(DataBlockFlags.TypeI);

                                    newList.Enqueue(tsPacket);
                                }

                            }

                            // With one PAT packet and one PMT packet, a count above two means at
                            // least one elementary packet was produced; otherwise no batch is
                            // emitted.
                            if (newList.Count > 2)
                                TSDate(newList, pcrLength, pcrDts);


                        }
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Creates the stream state for an input, gives it the next PID, and sets the stream type
        /// and PES stream id its codec needs before registering it. Only H.264 video (stream type
        /// 0x1B, stream id 0xE0) and ID3 metadata (stream type 0x15, private stream 1) are
        /// accepted; anything else throws ArgumentException.
        /// </summary>
        public void AddStream(Input input)
        {
            TSStream stream = new TSStream();

            input.TsStream = stream;

            stream.PId = AllocatePID();


            stream.Codec = input.ESFormat.Codec;


            stream.ContinuityCounter = 0;
            stream.Discontinuity = false;

            switch (input.ESFormat.Category)
            {
                case EsFormatCategory.Video:

                    switch (input.ESFormat.Codec)
                    {
                        case Codec.H264:
                            stream.StreamType = 0x1B;
                            stream.StreamId = 0xE0;
                            break;
                        default:
                            throw new ArgumentException("unsupported codec", "input");

                    }
                    break;
                case EsFormatCategory.Spu:
                    switch (input.ESFormat.Codec)
                    {


                        case Codec.ID3:
                            stream.StreamType = 0x15;
                            stream.StreamId = PESPacket.PrivateStream1;
                            break;
                        default:
                            throw new ArgumentException("unsupported codec", "input");
                    }
                    break;
                default:
                    throw new ArgumentException("only video inputs H264 and spu ID3 currently supported", "input");
            }

            stream.PesDatas = new Queue<DataBlock>();
            stream.PesDts = 0;
            stream.PesLength = 0;
            stream.PesUsed = 0;
            stream.KeyFrame = false;

            // A new input changes the PMT, so its version advances, wrapping at 32 to stay within
            // 5 bits.
            m_pmtVersionNumber = (byte)((m_pmtVersionNumber + 1) % 32);

            if (input.ESFormat.Category != EsFormatCategory.Spu)
            {
                // Only video reaches this point, so each video input that is added takes over the
                // clock role; the last one added carries the PCR.
                if ((m_pcrId == 0x1FFF) || (input.ESFormat.Category == EsFormatCategory.Video))
                {
                    /* Use the first stream or the first video stream as pcr */
                    m_pcrId = stream.PId;
                    m_pcrInput = input;
                }
            }

            m_inputs.Add(input);
        }

        public void RegisterForPacketEvents(NewTsPacketAvailableEventHandler handler)
        {
            NewTsPacketAvailable += handler;
        }

        public void UnregisterForPacketEvents(NewTsPacketAvailableEventHandler handler)
        {
            NewTsPacketAvailable -= handler;
        }
        #region Private functions

        /// <summary>
        /// With no subscribers the batch is simply discarded.
        /// </summary>
        private void NewPacketEvent(HlsTsFrame tsPackets)
        {
            if (NewTsPacketAvailable != null)
                NewTsPacketAvailable(tsPackets);
        }
        /**
             @brief Get an available program id.

             There are 8191 available ids for program elementary stream description.
             The id is used to multiplex different streams. Each type of content
             will use a different ind.
         */
        private ushort AllocatePID()
        {
            // Returns the current value and then advances it, giving 0x44, then 0x45, and so on.
            return m_freePid++;
        }

        /** 
             @brief Create an Elementary stream from a Data Block 

            Transport streams made of pes packets. Each packet contains some audio or video or data. 
            Is it splitted into PES because we have more data to send that the pes can hold.
         */
        private IEnumerable<DataBlock> ESToPES(DataBlock es, ESFormat inputFormat, int streamId, bool dataAlignment, int headerSize, int maxPesSize)
        {
            // Splits one elementary block into PES packets of at most maxPesSize payload bytes,
            // each prefixed by a header from PESHeader. Only the first packet carries PTS/DTS in
            // its header and the source Flags. Afterwards the source duration is divided evenly,
            // so each packet gets its own Dts and Length. Negative sizes throw; zero means use the
            // defaults.
            if (headerSize < 0)
            {
                throw new ArgumentException("headerSize must be 0 or greater", "headerSize");
            }
            if (maxPesSize < 0)
            {
                throw new ArgumentException("maxPesSize size must be 0 or greater", "maxPesSize");
            }

            List<DataBlock> output = new List<DataBlock>();

            long length;

            int destinationOffset;

            int dataOffset;

            int PTSDTSlength;

            /* This buffer will contain the header for each PES packet */
            byte[] pesHeader = new byte[50];


            // Zero falls back to PESPacket.MaxPayloadSize; non-video formats are also capped at
            // that size, while video may ask for larger packets.
            if (maxPesSize == 0 || (inputFormat.Category != EsFormatCategory.Video && maxPesSize > PESPacket.MaxPayloadSize))
            {
                maxPesSize = PESPacket.MaxPayloadSize;
            }


            // Finds the first 00 00 01 start code, after which i indexes the byte holding the NAL
            // unit type in its low 5 bits. When that type is not 9 (an H.264 access unit
            // delimiter) and at least four bytes remain from i, a delimiter 00 00 00 01 09 E0 is
            // put in front. Without a start code i ends past the buffer and nothing is added.
            if (inputFormat.Codec == Codec.InvalidCodec)
            {
                UInt32 i;


                for (i = 2; i < es.Buffer.Length; i++)
                {
                    if (es.Buffer[i - 2] == 0 && es.Buffer[i - 1] == 0 && es.Buffer[i] == 1)
                    {
                        //found the start of the startcode

                        break;
                    }
                }

                ++i;

                if (i <= es.Buffer.Length - 4 && (es.Buffer[i] & 0x1f) != 9)
                {
                    var newBuffer = new Byte[es.Buffer.Length + 6];

                    newBuffer[0] = 0x00;
                    newBuffer[1] = 0x00;
                    newBuffer[2] = 0x00;
                    newBuffer[3] = 0x01;
                    newBuffer[4] = 9;
                    newBuffer[5] = 0xe0;

                    Array.Copy(es.Buffer, 0, newBuffer, 6, es.Buffer.Length);

                    es.Buffer = newBuffer;
                }
            }

            /*
             * pts and dts need to be scaled to 90khz
             */
            long pts = es.Pts <= 0 ? 0 : es.Pts * 9 / 100;
            // Converts microseconds to 90 kHz ticks: 1,000,000 µs * 9 / 100 = 90,000. Zero or
            // negative values become 0, which PESHeader reads as no timestamp.
            long dts = es.Dts <= 0 ? 0 : es.Dts * 9 / 100;

            length = es.Buffer.Length;
            dataOffset = 0;

            // The do/while runs at least once, so an empty buffer still yields one header-only
            // block.
            do
            {
                int size;
                var blockSize = (int)Math.Min(length, maxPesSize);

                PTSDTSlength = PESHeader(pesHeader, pts, dts, blockSize, inputFormat, streamId, dataAlignment, headerSize);
                // Cleared so that later packets of the same frame carry no timestamps in their
                // headers.
                dts = 0;
                pts = 0;

                var block = new DataBlock(PTSDTSlength + blockSize);

                if (output.Count != 0)
                {
                    block.Dts = 0;
                    block.Pts = 0;
                    block.Length = 0;
                }
                else
                {
                    // The first packet keeps the source timing and flags, such as TypeI, which
                    // TsNew reads to mark key-frame packets.
                    block.Dts = es.Dts;
                    block.Pts = es.Pts;
                    block.Flags = es.Flags;
                    block.Length = es.Length;
                }

                Array.Copy(pesHeader, block.Buffer, PTSDTSlength);
                Array.Copy(es.Buffer, dataOffset, block.Buffer, PTSDTSlength, blockSize);



                output.Add(block);

                length -= blockSize;

                dataOffset += blockSize;

            }
            while (length > 0);

            // Spreads the first packet's duration across all packets. Example: Length 66,666 split
            // into 3 packets gives 22,222 each, with Dts d, d + 22,222 and d + 44,444.
            dts = output[0].Dts;
            length = output[0].Length / output.Count;

            foreach (var datablock in output)
            {
                datablock.Dts = dts;
                datablock.Length = length;
                dts += length;
            }


            return output;
        }
        /**
             @brief Create a PAT PSI section transported by several data block in
             a transport stream.

            Format is described here 
            http://www.etherguidesystems.com/Help/SDOs/MPEG/Syntax/Tables/PAT.aspx
            
            @returns several data blocs which together make the PAT.
        */
        private IEnumerable<DataBlock> GetPAT()
        {
            // Builds a PAT that maps program 1 to the PMT PID, turns its sections into blocks that
            // start with a pointer field, and cuts them into packets on PID 0, advancing m_pat's
            // continuity counter. It is rebuilt for every batch.
            PAT pat = new PAT((ushort)m_tsId, (byte)m_patVersionNumber, true);

            pat.Programs.Add(new PATProgram(m_pmtProgramNumber, m_pmt.PId));

            var PATSection = pat.GetPsiSections(0);

            /* Create a PES packet from the PSI section describing the streams */
            var patblocks = WritePSISection(PATSection);

            return PESToTS(patblocks, m_pat);
        }

        /**
              @brief Generate a PMT

              syntax format is described here
              http://www.etherguidesystems.com/Help/SDOs/MPEG/Syntax/Tables/PMT.aspx

              @returns Complete PMT as a blocks of data packets.
        */
        private IEnumerable<DataBlock> GetPMT()
        {
            List<DataBlock> blocks = new List<DataBlock>();
            List<PsiSection> psiSections = new List<PsiSection>();
            // Rebuilt for every batch from m_inputs with the current version and PCR PID; each
            // input becomes one elementary stream entry, in m_inputs order.
            var pmt = new Pmt(m_pmtProgramNumber, m_pmtVersionNumber, true, m_pcrId);

            /* Create list of data blocks we will send
             for our PMT. That is, one per stream.
            */

            for (var index = 0; index < m_inputs.Count; index++)
            {
                var stream = m_inputs[index].TsStream;

                // Each ID3 input also adds a metadata pointer descriptor at program level.
                if (stream.Codec == Codec.ID3)
                {
                    pmt.Descriptors.Add(new Id3MetadataPointerDescriptor(m_pmtProgramNumber));
                }


                pmt.AddEs(stream.Codec, stream.StreamType, stream.PId);
            }


            psiSections = pmt.GeneratePMTSections();
            blocks = WritePSISection(psiSections);



            List<DataBlock> out_blocks = new List<DataBlock>();
            // Packets go out on the PMT PID, using m_pmt's continuity counter.
            out_blocks.AddRange(PESToTS(blocks, m_pmt));

            return out_blocks;
        }


        /**
            @brief Generate PES header for a stream

            Formats are described here:
            http://www.etherguidesystems.com/Help/SDOs/MPEG/Syntax/Packet.aspx
            
            @returns Size of the header.
        */
        private int PESHeader(byte[] header, long pts, long dts, int esSize, ESFormat inputFormat, int streamId, bool dataAlignment, int headerSize)
        {
            // Writes a PES header into header and returns its length in bytes. The fixed part is
            // the start code, the stream id and a 16-bit packet length. Most stream ids then get
            // two flag bytes, a header-length byte, an optional PTS/DTS, extension bytes and 0xFF
            // stuffing up to headerSize. Example: video with both timestamps gives 3 + 1 + 2 + 3 +
            // 10 = 19 bytes.
            int extStreamId = 0;
            int subStreamId = -1;
            int priStreamId = 0;

            // Packed ids carry a sub-stream or extension id in their low byte, with the main id in
            // the byte above.
            if ((streamId >> 8) == PESPacket.PrivateStream1)
            {
                subStreamId = streamId & 0xff;
                streamId = PESPacket.PrivateStream1;
                extStreamId = 1;
                if ((subStreamId & 0xf0) == 0x80)
                {
                    extStreamId += 3;
                }
            }
            else if ((streamId >> 8) == PESPacket.ExtendedStreamId)
            {
                priStreamId = streamId & 0x7f;
                streamId = PESPacket.ExtendedStreamId;
            }

            /*
             * Here starts the real header
             */

            BitWriter bitWriter = new BitWriter(header);

            bitWriter.Write(24, PESPacket.StartCode);
            bitWriter.Write(8, (ulong)streamId);

            switch (streamId)
            {
                // These stream ids carry no optional header: only the length follows, and the
                // payload starts right after it.
                case PESPacket.Ecm:
                case PESPacket.Emm:
                case PESPacket.ProgramStreamMap:
                case PESPacket.Padding:
                case PESPacket.PrivateStream2:
                case PESPacket.DsmccStream:
                case PESPacket.ItuTH222_1TypeEStream:
                case PESPacket.ProgramStreamDirectory:
                    bitWriter.Write(16, (ulong)esSize);
                    bitWriter.Align();
                    return bitWriter.DataLength;
            }

            /*
             * From here we care about everything else
             */

            int ptsDtsFlag;
            bool needPes = false;

            // Both PTS and DTS (flags 3, 10 bytes) are written when both are positive on a
            // non-metadata stream and they differ or the codec is video other than MPGV. Only a
            // PTS (flags 2, 5 bytes) is written when the PTS is positive or for aligned ID3
            // metadata, even when its PTS is 0. Otherwise none is written; a non-zero headerSize
            // from the caller is kept instead of these defaults.
            if (pts > 0 && dts > 0 && inputFormat.Category != EsFormatCategory.Spu && (pts != dts || ((inputFormat.Category == EsFormatCategory.Video) && (inputFormat.Codec != Codec.MPGV))))
            {
                ptsDtsFlag = 3;
                if (headerSize == 0)
                {
                    headerSize = 10;
                }
            }
            else if (pts > 0 || (inputFormat.Category == EsFormatCategory.Spu && inputFormat.Codec == Codec.ID3 && dataAlignment))
            {
                ptsDtsFlag = 2;
                if (headerSize == 0)
                {
                    headerSize = 5;
                }
            }
            else
            {
                ptsDtsFlag = 0;
            }

            // 0xFD needs the PES extension: two bytes for the extension id plus one for the
            // extension flags.
            if (streamId == 0xFD)
            {
                needPes = true;
                headerSize += 2;
            }
            if (needPes)
            {
                headerSize += 1;
            }
            // A payload above 65500 bytes gets a length of 0. Otherwise the length counts the 3
            // flag and length bytes, the optional header and the payload, e.g. 1000 + 0 + 3 + 10 =
            // 1013.
            if (esSize > 65500)
            {
                bitWriter.Write(16, (ulong)0);
            }
            else
            {
                bitWriter.Write(16, (ulong)(esSize + extStreamId + 3 + headerSize)); /* pes length */
            }

            bitWriter.Write(2, 2);
            bitWriter.Write(2, 0);
            bitWriter.Write(1, 0);
            bitWriter.Write(dataAlignment);
            bitWriter.Write(1, 0);
            bitWriter.Write(1, 0);

            // PTS/DTS flags, then the ESCR, ES rate, trick mode, copy info and CRC flags all off,
            // then the extension flag and the optional header length.
            bitWriter.Write(2, (ulong)ptsDtsFlag);
            bitWriter.Write(1, 0);
            bitWriter.Write(1, 0);
            bitWriter.Write(1, 0);
            bitWriter.Write(1, 0);
            bitWriter.Write(1, 0);

            bitWriter.Write(needPes);
            bitWriter.Write(8, (ulong)headerSize);

            // The 33-bit timestamp is written as 3 + 15 + 15 bits, each group followed by a marker
            // bit, after a 4-bit prefix: 0010 for PTS only, 0011 when a DTS follows. headerSize
            // drops by the 5 bytes used, so whatever remains becomes stuffing.
            if ((ptsDtsFlag & 0x2) != 0)
            {
                bitWriter.Write(4, (ulong)ptsDtsFlag);
                bitWriter.Write(3, (ulong)(pts >> 30)); /* 33..31 */
                bitWriter.Write(1, 1);
                bitWriter.Write(15, (ulong)(pts >> 15)); /* 30..15 */
                bitWriter.Write(1, 1);
                bitWriter.Write(15, (ulong)pts); /* 14..0 */
                bitWriter.Write(1, 1);
                headerSize -= 5;
            }

            // The DTS uses the prefix 0001 and the same 3 + 15 + 15 bit layout.
            if ((ptsDtsFlag & 0x1) != 0)
            {
                bitWriter.Write(4, 1);
                bitWriter.Write(3, (ulong)(dts >> 30));
                bitWriter.Write(1, 1);
                bitWriter.Write(15, (ulong)(dts >> 15));
                bitWriter.Write(1, 1);
                bitWriter.Write(15, (ulong)dts);
                bitWriter.Write(1, 1);
                headerSize -= 5;
            }

            if (needPes)
            {
                bitWriter.Write(1, 0); /*PTS_DTS_flags */
                bitWriter.Write(1, 0); /*ESCR_flag */
                bitWriter.Write(1, 0); /*ES_rate_flag */
                bitWriter.Write(1, 0); /*DSM_trick_mode_flag */
                bitWriter.Write(3, 7);/* additional_copy_info_flag, PES_CRC_FLag, PES_extension_flag */

                /* Stream id , and stream id extension */
                bitWriter.Write(1, 0x01);
                if (streamId == 0xFD)
                {
                    bitWriter.Write(1, 0x01);
                    bitWriter.Write(7, 0x01);
                    bitWriter.Write(1, 1);
                    bitWriter.Write(7, (ulong)priStreamId);
                    headerSize -= 2;
                }
                headerSize -= 1;
            }

            // Pads the rest of the declared header length with 0xFF, so a headerSize larger than
            // the fields actually written is honored.
            while (headerSize > 0)
            {
                bitWriter.Write(8, 0xff);
                headerSize -= 1;
            }

            bitWriter.Align();

            // Adds the private stream 1 sub-stream id byte, plus three more bytes for ids 0x80 to
            // 0x8F, matching the extStreamId counted in the length field.
            if (streamId == 0xBD && subStreamId != -1)
            {
                bitWriter.Write(8, (ulong)subStreamId);

                if ((subStreamId & 0xf0) == 0x80)
                {
                    bitWriter.Write(24, 0);
                }
            }

            bitWriter.Align();

            return bitWriter.DataLength;
        }

        /**
              @brief Transform a PES packet into a TS packet

              All demuxable data is transported into a TS

              Format is described there
              http://www.etherguidesystems.com/Help/SDOs/MPEG/Syntax/ISO-IEC-13818-1_MPEG2_Transport-Stream(TS).aspx


              @param blocks list of datablocks to retrieve the next PES packets from
              @param stream

              @returns List of block (TS block, contains a part of the PES)
        */
        private List<DataBlock> PESToTS(List<DataBlock> blocks, TSStream tsStream)
        {
            /* The return will be a list of datablocks*/
            List<DataBlock> tsPackets = new List<DataBlock>();

            // Cuts each block into transport packets on tsStream's PID, and the first packet of
            // each block sets payload_unit_start. Header bytes: sync byte, start flag with the top
            // 5 PID bits, low PID byte, then adaptation control (0x30 with an adaptation field,
            // 0x10 payload only) combined with the 4-bit continuity counter, which advances per
            // packet modulo 16.
            foreach (DataBlock packet in blocks)
            {
                bool unitStart = true;


                UInt32 offset = 0;


                int remaining = packet.Buffer.Length;
                byte[] srcBuffer = packet.Buffer;

                while (remaining > 0)
                {
                    DataBlock ts = new DataBlock(TSPacket.TotalLength);

                    int write = Math.Min(remaining, TSPacket.MaxPayloadSize);
                    // Only a short final piece needs an adaptation field, to pad the packet; the
                    // payload is copied to the end of the packet, so the padding sits before it.
                    bool adaptationField = (remaining < TSPacket.MaxPayloadSize);

                    ts.Buffer[0] = TSPacket.SyncByte;
                    ts.Buffer[1] = (byte)((unitStart ? 0x40 : 0x00) | ((tsStream.PId >> 8) & 0x1F));
                    ts.Buffer[2] = (byte)(tsStream.PId & 0xff);
                    ts.Buffer[3] = (byte)((adaptationField ? 0x30 : 0x10) | tsStream.ContinuityCounter);

                    unitStart = false;

                    tsStream.ContinuityCounter = (tsStream.ContinuityCounter + 1) % 16;

                    if (adaptationField)
                    {
                        // The adaptation field fills the gap, and its length byte holds
                        // stuffingLength - 1. With a gap of 1 only that length byte (0) is
                        // written. With more, a flags byte follows, with discontinuity set once if
                        // pending, and the rest is 0xFF.
                        int stuffingLength = TSPacket.MaxPayloadSize - write;
                        ts.Buffer[4] = (byte)(stuffingLength - 1);
                        if (stuffingLength > 1)
                        {
                            ts.Buffer[5] = 0x00;

                            if (tsStream.Discontinuity)
                            {
                                ts.Buffer[5] |= 0x80;
                                tsStream.Discontinuity = false;
                            }

                            for (int tsStuffIndex = 6; tsStuffIndex < 6 + stuffingLength - 2; tsStuffIndex++)
                            {
                                ts.Buffer[tsStuffIndex] = 0xFF;
                            }

                        }
                    }

                    Array.Copy(srcBuffer, offset, ts.Buffer, TSPacket.TotalLength - write, write);


                    tsPackets.Add(ts);

                    offset += (uint)write;
                    remaining -= write;

                }
            }

            return tsPackets;
        }

        private void TSSchedule(Queue<DataBlock> tsPackets, long pcrLength, long pcrDts)
        {
            // Spreads packets evenly over pcrLength from pcrDts, but splits the window when a
            // packet's own Dts lags its slot by more than two thirds of DtsDelay. Packets up to
            // that point, plus the following ones whose lag does not shrink, are dated over the
            // time up to the last such packet's Dts. The rest are scheduled recursively from
            // there; without such a lag, all packets are dated over the whole window.
            Queue<DataBlock> tmpTsPackets = new Queue<DataBlock>();
            int packetCount = tsPackets.Count;

            // A non-positive window falls back to one unit per packet.
            if (pcrLength <= 0)
                pcrLength = packetCount;

            for (int i = 0; i < packetCount; i++)
            {
                DataBlock packet = tsPackets.Dequeue();
                long packetDts = pcrDts + pcrLength * i / packetCount;

                tmpTsPackets.Enqueue(packet);

                // Packets with Dts 0 are never checked. Example: DtsDelay 300,000 allows 200,000
                // µs of lag, so a packet with Dts 1,000,000 in slot 1,250,000 triggers the split.
                if (packet.Dts > 0 && packet.Dts + DtsDelay * 2 / 3 < packetDts)
                {
                    long pcrDelta = packetDts - packet.Dts;
                    long dateDiscont = packet.Dts;

                    if (tsPackets.Count > 0)
                    {
                        packet = tsPackets.Peek();
                    }
                    else
                    {
                        packet = null;
                    }

                    i++;

                    packetDts = pcrDts + pcrLength * i / packetCount;


                    while ((packet != null) && (packetDts - packet.Dts >= pcrDelta))
                    {
                        packet = tsPackets.Dequeue();

                        pcrDelta = packetDts - packet.Dts;
                        dateDiscont = packet.Dts;
                        tmpTsPackets.Enqueue(packet);


                        if (tsPackets.Count > 0)
                        {
                            packet = tsPackets.Peek();
                        }
                        else
                        {
                            packet = null;
                        }

                        i++;

                        packetDts = pcrDts + pcrLength * i / packetCount;



                    }

                    TraceDebug("adjusting rate at " + (dateDiscont - pcrDts) + "/ " + pcrLength);

                    if (tmpTsPackets.Count > 0)
                        TSDate(tmpTsPackets, dateDiscont - pcrDts, pcrDts);

                    // The remaining window runs from dateDiscont to the original end, pcrDts +
                    // pcrLength.
                    if (tsPackets.Count > 0)
                        TSSchedule(tsPackets, pcrDts + pcrLength - dateDiscont, dateDiscont);

                    return;
                }
            }
            if (tmpTsPackets.Count > 0)
                TSDate(tmpTsPackets, pcrLength, pcrDts);

        }

        private void TraceDebug(String output)
        {
            // Writes to both System.Diagnostics.Trace and the instance logger; m_logger is null
            // after Dispose.
            Trace.WriteLine(output);
            m_logger.TraceDebug(output);
        }

        private void TSDate(Queue<DataBlock> newList, long pcrLength, long pcrDts)
        {
            // Gives each packet an evenly spaced Dts across the window and an equal share of its
            // length, and writes PCR values into the packets TsNew marked with Clock. It then
            // raises the event with the whole batch, leaving newList empty.
            int packetCount = newList.Count;

            List<DataBlock> outBuffer = new List<DataBlock>();

            // The rate is only logged: bits per second = packetCount * TotalLength * 8 / seconds,
            // computed here as * 8000 / milliseconds. Windows under 1000 µs fall back to one unit
            // per packet, so packet i gets Dts pcrDts + i and Length 1.
            if (pcrLength / 1000 > 0) //avoid divide by 0 error.
            {
                int rate = (int)(packetCount * TSPacket.TotalLength * 8000 / (pcrLength / 1000));
                TraceDebug("bitrate " + rate + "bi/s");
            }
            else
                pcrLength = packetCount;

            for (int i = 0; i < packetCount; i++)
            {
                DataBlock packet = newList.Dequeue();

                // Example: 40 packets over 66,666 µs get slots at 66,666 * i / 40 past pcrDts and
                // a Length of 1,666 each.
                long packetDts = pcrDts + pcrLength * i / packetCount;

                packet.Dts = packetDts;
                packet.Length = pcrLength / packetCount;

                if (packet.Flags.HasFlag(DataBlockFlags.Clock))
                {
                    // The PCR is the packet's slot time minus DtsDelay.
                    TSSetPCR(packet, packetDts - DtsDelay);
                }

                outBuffer.Add(packet);


            }


            HlsTsFrame hlsPackets = new HlsTsFrame(outBuffer, false);

            NewPacketEvent(hlsPackets);
        }

        /**
              @brief Get a transport stream block for stream and see if we should
              also include the pcr in it.

              @param stream Stream to retreive 
              @param pcr True if this is a PCR packet (max delay between
              2 PCR packets must stay < 0.1 sec ) 
              @returns A complete TS packet
        */
        private DataBlock TsNew(TSStream stream, bool pcr)
        {
            // Builds one transport packet from the head PES block of stream, starting at PesUsed,
            // and advances the stream's buffer state; the stream must have a queued block. With
            // pcr set, the payload shrinks by 8 bytes to make room for an adaptation field holding
            // the PCR flag and six PCR bytes, whose value TSDate later fills in through TSSetPCR.
            var block = stream.PesDatas.First();


            bool start = false;

            bool adaptationField = false;
            const int PAYLOAD_SIZE_WITH_PCR = TSPacket.MaxPayloadSize - 8;
            const int PAYLOAD_SIZE_NO_PCR = TSPacket.MaxPayloadSize;

            /* Maximum size possible we can get */
            int maxWrite = pcr ? PAYLOAD_SIZE_WITH_PCR : PAYLOAD_SIZE_NO_PCR;

            // A packet that starts at byte 0 of a PES block sets payload_unit_start.
            if (stream.PesUsed <= 0)
            {
                start = true;
            }

            int write = Math.Min(block.Buffer.Length - stream.PesUsed, maxWrite);

            if(pcr || write < maxWrite)
            {
                adaptationField = true;
            }

            DataBlock ts = new DataBlock(TSPacket.TotalLength);


            // Only the first packet of an I-frame block is flagged TypeI.
            if (start && !block.Flags.HasFlag(DataBlockFlags.NoKeyFrame) && block.Flags.HasFlag(DataBlockFlags.TypeI))
            {
                ts.Flags |= DataBlockFlags.TypeI;
            }
            // Holds the block's start time until TSDate overwrites it with the packet's slot time.
            ts.Dts = block.Dts;

            ts.Buffer[0] = TSPacket.SyncByte;
            ts.Buffer[1] = (byte)((start ? 0x40 : 0x00) | ((stream.PId >> 8) & 0x1F));
            ts.Buffer[2] = (byte)(stream.PId & 0xff);
            ts.Buffer[3] = (byte)((adaptationField ? 0x30 : 0x10) | stream.ContinuityCounter);

            stream.ContinuityCounter = (stream.ContinuityCounter + 1) % 16;

            /* Handle Discontinuity flag */
            stream.Discontinuity = ts.Flags.HasFlag(DataBlockFlags.Discontinuity);

            if (adaptationField)
            {
                if (pcr)
                {
                    int stuffingLength = maxWrite - write;

                    ts.Flags |= DataBlockFlags.Clock;
                    // The adaptation field length counts the flags byte, the six PCR bytes and the
                    // stuffing, giving 7 + stuffingLength; 0x10 is the PCR flag.
                    ts.Buffer[4] = (byte)(7 + stuffingLength);
                    ts.Buffer[5] = 0x10;

                    if (stream.Discontinuity)
                    {
                        ts.Buffer[5] |= 0x80;
                        stream.Discontinuity = false;
                    }

                    // Placeholder PCR: base zero, 0x7e sets the six reserved bits, extension zero;
                    // TSSetPCR later writes the base around those reserved bits.
                    ts.Buffer[6] = 0;
                    ts.Buffer[7] = 0;
                    ts.Buffer[8] = 0;
                    ts.Buffer[9] = 0;
                    ts.Buffer[10] = 0x7e;
                    ts.Buffer[11] = 0;

                    for (int i = 12; i < 12 + stuffingLength; i++)
                    {
                        ts.Buffer[i] = 0xFF;
                    }

                }
                else
                {
                    // Without a PCR, the padding uses the same layout as in PESToTS.
                    int stuffingLength = maxWrite - write;

                    ts.Buffer[4] = (byte)(stuffingLength - 1);
                    if (stuffingLength > 1)
                    {
                        ts.Buffer[5] = 0x00;
                        for (int tsStuffIndex = 6; tsStuffIndex < 6 + stuffingLength - 2; tsStuffIndex++)
                        {
                            ts.Buffer[tsStuffIndex] = 0xFF;
                        }
                    }
                }
            }

            // The payload ends at the packet end, after any adaptation field.
            Array.Copy(block.Buffer, stream.PesUsed, ts.Buffer, TSPacket.TotalLength - write, write);

            stream.PesUsed += write;

            // The buffered start moves in proportion to the bytes sent. Example: a block with Dts
            // 1,000,000, Length 66,000 and 1000 bytes has PesDts 1,033,000 after 500 bytes, and
            // PesLength drops by 33,000.
            stream.PesDts = block.Dts + block.Length * stream.PesUsed / block.Buffer.Length;

            stream.PesLength -= block.Length * write / block.Buffer.Length;

            /* No more data to send from this PES packet */
            if (stream.PesUsed >= block.Buffer.Length) 
            {
                // When a block is finished, the totals are recomputed from the blocks still
                // queued, which clears rounding drift; an empty queue sets PesDts to 0, so
                // scheduling skips the stream.
                stream.PesDatas.Dequeue();


                /* Update the dts/pts for the next block... */
                if (stream.PesDatas.Count > 0)
                {
                    var firstBlock = true;

                    foreach (var pesBlock in stream.PesDatas)
                    {
                        if (firstBlock)
                        {
                            stream.PesDts = pesBlock.Dts;
                            stream.PesLength = 0;
                            firstBlock = false;
                        }

                        stream.PesLength += pesBlock.Length;
                    }
                }
                else
                {
                    stream.PesDts = 0;
                    stream.PesLength = 0;
                }
                stream.PesUsed = 0;
            }
            return ts;
        }

        private void TSSetPCR(DataBlock tsPacket, long dts)
        {
            TraceDebug("TSSetPCR " + dts);
            // Writes a 33-bit 90 kHz PCR base: bits 32..1 go into bytes 6 to 9 and bit 0 into the
            // top bit of byte 10, ORed in so the reserved bits stay set. Example: dts 1,000,000
            // gives 90,000, so bytes 6 to 9 are 00 00 AF C8 and bit 0 is 0.
            long pcr = dts * 9 / 100;
            tsPacket.Buffer[6] = (byte)((pcr >> 25) & 0xff);
            tsPacket.Buffer[7] = (byte)((pcr >> 17) & 0xff);
            tsPacket.Buffer[8] = (byte)((pcr >> 9) & 0xff);
            tsPacket.Buffer[9] = (byte)((pcr >> 1) & 0xff);
            tsPacket.Buffer[10] |= (byte)((pcr << 7) & 0x80);

        }


        /**
              @brief Format the transport stream blocks from PSI section

              @param psiSections PSI section to format into TS
              @returns TS buffer with each block containing its corresponding
              packet.
        */
        private List<DataBlock> WritePSISection(List<PsiSection> psiSections)
        {
            List<DataBlock> blocks = new List<DataBlock>();

            foreach (var section in psiSections)
            {
                // Each section becomes one block whose first byte is a pointer field of 0, so the
                // section begins right after it. PayloadEnd bytes are copied, plus four more when
                // SyntaxIndicator is set; e.g. PayloadEnd 17 with the indicator copies 21 bytes
                // into a 22-byte block.
                int packetSize = section.PayloadEnd + (section.SyntaxIndicator ? 4 : 0);
                DataBlock newBlock = new DataBlock(packetSize + 1);

                // Zeroed timing marks these blocks as carrying no time of their own.
                newBlock.Dts = 0;
                newBlock.Pts = 0;
                newBlock.Length = 0;

                newBlock.Buffer[0] = 0x00; /* Pointer */

                Array.Copy(section.Data, 0, newBlock.Buffer, 1, packetSize);

                blocks.Add(newBlock);
            }

            return blocks;
        }

        #endregion
    }
}
