/*
 * Parses an SDP message into one announcement for each well-formed media (m=) line, recording its
 * media type, port and stream direction. Lines are handled in order: an m= line opens a new
 * announcement, and a later direction attribute (a=sendrecv, a=sendonly, a=recvonly, a=inactive)
 * sets the status of the most recent one. Other lines, and direction attributes that come before
 * any m= line, are ignored.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using System.Text.RegularExpressions;
using Lantedor.Mobile.Core.SDP;

namespace Lantedor.Mobile.Core.Services.SDP;

/// <inheritdoc cref="ISDPService"/>
public sealed class SDPService : ISDPService
{
	private readonly ILogger _logger;

	public SDPService(ILogger<SDPService> logger)
	{
		_logger = logger;
	}

	/// <inheritdoc/>
	public IList<SDPMediaAnnouncement> ParseMediaReception(string sdpMessage)
	{
		var mediaReception = new List<SDPMediaAnnouncement>();
		// RemoveEmptyEntries drops blank lines, so mixed line endings leave no empty entries.
		var lines = sdpMessage.Split(["\r\n", "\r", "\n"], System.StringSplitOptions.RemoveEmptyEntries);
		SDPMediaAnnouncement currentMediaAnnouncement = null;

		foreach (var line in lines)
		{
			string trimmedLine = line.Trim();

			if (!trimmedLine.StartsWith("m="))
			{
				if (IsMediaStreamStatusAttribute(trimmedLine, out var mediaStreamStatus))
				{
					if (currentMediaAnnouncement != null)
					{
						currentMediaAnnouncement.MediaStreamStatus = mediaStreamStatus;
					}
				}
				continue;
			}

			// The pattern expects type, port and transport separated by whitespace, so "audio
			// 49170 RTP/AVP 0" gives type audio and port 49170.
			var match = Regex.Match(trimmedLine.Substring(2),
				@"(?<type>\w+)\s+(?<port>\d+)\s+(?<transport>\S+)(\s*)(?<formats>.*)$");

			if (match.Success)
			{
				// An unknown type skips the line but keeps the previous announcement current, so
				// the attributes that follow still apply to it.
				var mediaType = GetSDPMediaType(match.Result("${type}"));
				if (mediaType == null)
				{
					_logger.LogError("A media line in SDP was invalid: " + trimmedLine.Substring(2) + ".");
					continue;
				}

				SDPMediaAnnouncement mediaAnnouncement = new SDPMediaAnnouncement(mediaType.Value);

				// The port already matched \d+, so TryParse fails only on overflow (for example
				// 99999999999), which leaves Port at 0.
				int.TryParse(match.Result("${port}"), out mediaAnnouncement.Port);

				// Audio and video start as SendRecv until an attribute changes them. Other types
				// keep the status set by the constructor.
				if (mediaAnnouncement.Media == SDPMediaTypesEnum.audio || mediaAnnouncement.Media == SDPMediaTypesEnum.video)
					mediaAnnouncement.MediaStreamStatus = MediaStreamStatusEnum.SendRecv;

				mediaReception.Add(mediaAnnouncement);
				currentMediaAnnouncement = mediaAnnouncement;
			}
			else
			{
				_logger.LogError("A media line in SDP was invalid: " + trimmedLine.Substring(2) + ".");
			}
		}

		return mediaReception;
	}


	private SDPMediaTypesEnum? GetSDPMediaType(string mediaType)
	{
		// IsDefined is case-sensitive, so only names in exact case get through, even though Parse
		// ignores case.
		if (mediaType is null || !System.Enum.IsDefined(typeof(SDPMediaTypesEnum), mediaType))
		{
			return null;
		}

		return (SDPMediaTypesEnum)System.Enum.Parse(typeof(SDPMediaTypesEnum), mediaType, true);
	}

	private bool IsMediaStreamStatusAttribute(string attributeString, out MediaStreamStatusEnum mediaStreamStatus)
	{
		mediaStreamStatus = MediaStreamStatusEnum.SendRecv;

		if (string.IsNullOrEmpty(attributeString))
			return false;

		// Lowercasing first means "A=SendOnly" also matches.
		switch (attributeString.ToLower())
		{
			case "a=sendrecv":
				mediaStreamStatus = MediaStreamStatusEnum.SendRecv;
				return true;
			case "a=sendonly":
				mediaStreamStatus = MediaStreamStatusEnum.SendOnly;
				return true;
			case "a=recvonly":
				mediaStreamStatus = MediaStreamStatusEnum.RecvOnly;
				return true;
			case "a=inactive":
				mediaStreamStatus = MediaStreamStatusEnum.Inactive;
				return true;
		}

		return false;
	}
}
