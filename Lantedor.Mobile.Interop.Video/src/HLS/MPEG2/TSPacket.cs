/*
 * Holds the fixed sizes of an MPEG-2 transport stream packet and the parsing state kept for each
 * stream. Each TSStream tracks one PID's continuity counter and its pending PES data, and the two
 * subclasses list the PIDs that a PAT or PMT refers to.
 */
using System.Collections.Generic;

namespace Lantedor.Mobile.Interop.Video.HLS.MPEG2
{
	internal class TSPacket
	{
		public const byte SyncByte = 0x47;
		public const int TotalLength = 188;
		public const int HeaderLength = 4;
		/// <summary>
		/// 184 is TotalLength minus HeaderLength (188 - 4).
		/// </summary>
		public const int MaxPayloadSize = 184;
	}

	/// <summary>
	/// Base class for Tsstreams.
	/// </summary>
	internal class TSStream
	{
		public Codec Codec;
		public int ContinuityCounter;
		public bool Discontinuity;
		public int EsId;
		public bool KeyFrame;
		public long PesDts;
		public long PesLength;
		public int PesUsed;
		public ushort PId;
		public ushort StreamId;
		public Queue<DataBlock> PesDatas = new Queue<DataBlock>();
		public byte StreamType;
	}

	// A pmt has n inputs.
	class PmtTsStream : TSStream
	{
		public List<ushort> AssociatedInputs = new List<ushort>();
	}

	// A pat has n pmt.
	class PatTsStream : TSStream
	{
		public List<ushort> AssociatedPmts = new List<ushort>();
	}
}
