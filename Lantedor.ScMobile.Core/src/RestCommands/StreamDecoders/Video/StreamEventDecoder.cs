/*
 * Turns an event type name and its raw payload bytes into a typed stream event. DecodeEvent
 * switches on the name, opens a BinaryReader over the bytes and reads the fields in a fixed order
 * through three helpers: length-prefixed UTF-8 strings, length-prefixed byte arrays, and 64-bit
 * millisecond counts since UnixEpoch, where -1 means no time. BinaryReader reads integers
 * little-endian. An unknown type name yields null, and a payload too short for a fixed-size read
 * makes the reader throw.
 */
using System;
using System.IO;
using System.Text;

namespace Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video
{
    internal static class StreamEventDecoder
    {
        /// <summary>
        /// Type names are matched exactly and case-sensitively; data may be null for the closing
        /// and keepalive branches, since those branches never touch it.
        /// </summary>
        public static IStreamEvent DecodeEvent(string eventType, byte[] data)
        {
            switch (eventType)
            {
                case ServerIdStreamEvent.TypeName:
                    using (var ms = new MemoryStream(data))
                    using (var r = new BinaryReader(ms))
                    {
                        return new ServerIdStreamEvent(ReadStringFromBinary(r));
                    }
                case InstanceIdStreamEvent.TypeName:
                    using (var ms = new MemoryStream(data))
                    using (var r = new BinaryReader(ms))
                    {
                        // The Guid is built from its string form, so the payload must hold Guid
                        // text rather than 16 raw bytes.
                        return new InstanceIdStreamEvent(new Guid(ReadStringFromBinary(r)));
                    }
                case MjpegFrameStreamEvent.TypeName:
                    using (var ms = new MemoryStream(data))
                    using (var r = new BinaryReader(ms))
                    {
                        // The field order is fixed: an 8-byte time, a 4-byte offset, a string,
                        // then the image bytes; reordering these reads would misalign every later
                        // field.
                        var utcSeconds = ReadDateTimeFromBinary(r);
                        var utcOffset = r.ReadInt32();
                        var tzAbbr = ReadStringFromBinary(r);
                        var imageData = ReadByteArrayFromBinary(r);
                        // Without a timestamp the frame gets DateTime.MinValue through the short
                        // constructor, which drops the offset and abbreviation already read; those
                        // bytes still had to be consumed to reach the image.
                        return utcSeconds != null ? new MjpegFrameStreamEvent(new VideoFrameContent(imageData, utcSeconds.Value), utcOffset, tzAbbr) : new MjpegFrameStreamEvent(new VideoFrameContent(imageData, DateTime.MinValue));
                    }
                case ClosingStreamEvent.TypeName:
                    return new ClosingStreamEvent();
                case KeepAliveStreamEvent.TypeName:
                    return new KeepAliveStreamEvent();
                case PlayerStateStreamEvent.TypeName:
                    PlayerState playerState;
                    string extraInfo;

                    using (var ms = new MemoryStream(data))
                    using (var r = new BinaryReader(ms))
                    {
                        // The byte is cast without a range check, so a value with no matching
                        // PlayerState name passes through as is.
                        playerState = (PlayerState)r.ReadByte();
                        extraInfo = ReadStringFromBinary(r);
                    }

                    return new PlayerStateStreamEvent(playerState, extraInfo);
                case VideoBlockedStreamEvent.TypeName:
                    using (var ms = new MemoryStream(data))
                    using (var r = new BinaryReader(ms))
                    {
                        var utcSeconds = ReadDateTimeFromBinary(r);
                        var utcOffset = r.ReadInt32();
                        var tzAbbr = ReadStringFromBinary(r);

                        // A missing time becomes DateTime.MinValue, but unlike the frame branch,
                        // the offset and abbreviation are kept.
                        return new VideoBlockedStreamEvent(utcSeconds ?? DateTime.MinValue, utcOffset, tzAbbr);
                    }
                case CameraInfoStreamEvent.TypeName:
                    using (var ms = new MemoryStream(data))
                    using (var r = new BinaryReader(ms))
                    {
                        var timeZoneId = ReadStringFromBinary(r);
                        // Only the lowest bit is tested and the other bits are ignored; for
                        // example, 0x03 gives online and 0x02 gives offline.
                        var flags = (CameraInfoStreamEvent.CameraInfoFlags)r.ReadByte();

                        var isOnline = flags.HasFlag(CameraInfoStreamEvent.CameraInfoFlags.IsOnline);

                        return new CameraInfoStreamEvent(timeZoneId, isOnline);
                    }
                case VideoSequenceSkippedEvent.TypeName:
                    using (var ms = new MemoryStream(data))
                    using (var r = new BinaryReader(ms))
                    {
                        // Only a byte of exactly 1 counts as true; 2 or 255 both give false.
                        var fromSeek = r.ReadByte() == 1;

                        return new VideoSequenceSkippedEvent(fromSeek);
                    }
            }

            // Unknown type names fall through to null, so callers must handle a null result.
            return null;
        }

        private static byte[] ReadByteArrayFromBinary(BinaryReader reader)
        {
            // The size is a 4-byte little-endian count; a size of zero returns a new empty array
            // without reading further.
            var size = reader.ReadInt32();
            if (size == 0)
            {
                return new byte[0];
            }

            // ReadBytes can return fewer than size bytes if the stream ends early.
            return reader.ReadBytes(size);
        }

        private static DateTime? ReadDateTimeFromBinary(BinaryReader reader)
        {
            // The value is a count of milliseconds, not DateTime ticks; for example, 1000 decodes
            // to one second after UnixEpoch.
            var ticks = reader.ReadInt64();
            if (ticks == -1)
            {
                return null;
            }

            // Adding to the UTC epoch keeps Kind as Utc, which VideoFrameContent requires for any
            // time other than MinValue.
            return StreamEventBase.UnixEpoch + TimeSpan.FromMilliseconds(ticks);
        }

        private static string ReadStringFromBinary(BinaryReader reader)
        {
            var size = reader.ReadInt32();
            if (size == 0)
            {
                return string.Empty;
            }

            var bytes = reader.ReadBytes(size);
            // Bytes are decoded as UTF-8; for example, a count of 3 followed by the bytes of "abc"
            // gives "abc".
            return Encoding.UTF8.GetString(bytes, 0, size);
        }
    }
}
