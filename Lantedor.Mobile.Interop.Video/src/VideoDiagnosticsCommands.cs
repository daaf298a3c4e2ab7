using System;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Sdk.Media;

namespace Lantedor.Mobile.Interop.Video
{
	/// <summary>One row of the video sources report (operator command SaveVideosToCsv).</summary>
	public class VideoSourceData
	{
		public Guid CameraId { get; set; }
		public string CameraName { get; set; }
		public int StreamersCount { get; set; }
		public int CounterReceivedFramesPerSecond { get; set; }
		public int CounterSentFramesPerSecond { get; set; }
		public int CountReceivedKiloBytesPerSecond { get; set; }
		public int CountSentKiloBytesPerSecond { get; set; }
		public VideoSourceState State { get; set; }
		public bool IsLive { get; set; }
		public StreamType StreamType { get; set; }
	}

	/// <summary>One row of the video streamers report.</summary>
	public class VideoStreamerData
	{
		public Guid CameraId { get; set; }
		public Guid InstanceId { get; set; }
		public string SessionId { get; set; }
		public string UserName { get; set; }
		public int CounterFramesPerSecond { get; set; }
		public int CountKiloBytesPerSecond { get; set; }
		public long OutboundBytesCount { get; set; }
	}

	/// <summary>Asks for the video sources that have streamers.</summary>
	public class GetAllVideoSourcesCommand : CommandMessage<VideoSourceData[]>
	{
	}

	/// <summary>Asks for the active streamers.</summary>
	public class GetAllVideoStreamersCommand : CommandMessage<VideoStreamerData[]>
	{
	}
}
