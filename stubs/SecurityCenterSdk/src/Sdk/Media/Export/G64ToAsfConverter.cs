// Stand-in for the Security Center SDK (Lantedor.Sdk.Media.Export.G64ToAsfConverter): converts a .g64
// export into an ASF file with one Motion JPEG video stream, on a background thread, optionally
// resized (profile) and with the date/time and camera name drawn on the pictures. No audio is recorded.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace Lantedor.Sdk.Media.Export
{
    public class G64ToAsfConverter : IDisposable
    {
        private const string OriginalSizeProfile = "mjpeg";
        private const string SmallProfile = "mjpeg-320x240";
        private string m_source, m_destination, m_profile;
        private bool m_displayDateTime, m_writeCameraName;
        private volatile bool m_cancel;

        public event ProgressChangedEventHandler ProgressChanged;

        public event EventHandler<ConversionFinishedEventArgs> ConversionFinished;

        /// <summary>The profiles an ASF export can be made with.</summary>
        public List<AsfProfile> GetAsfProfilesInformation()
        {
            return new List<AsfProfile>
            {
                new AsfProfile { Name = "Motion JPEG", Description = "Motion JPEG video at the camera's size", Profile = OriginalSizeProfile },
                new AsfProfile { Name = "Motion JPEG 320x240", Description = "Motion JPEG video at 320x240", Profile = SmallProfile }
            };
        }

        public void Initialize(string sourceFile, bool displayDateTime, bool writeCameraName, bool exportAudio, string destinationFile, string profile)
        {
            m_source = sourceFile;
            m_displayDateTime = displayDateTime;
            m_writeCameraName = writeCameraName;
            m_destination = destinationFile;
            m_profile = string.IsNullOrEmpty(profile) ? OriginalSizeProfile : profile;
            if (m_profile != OriginalSizeProfile && m_profile != SmallProfile)
            {
                throw new ArgumentException("Unknown ASF profile " + profile, "profile");
            }
        }

        public void BeginConversion()
        {
            if (m_source == null)
            {
                throw new InvalidOperationException("G64ToAsfConverter is not initialized");
            }
            m_cancel = false;
            var thread = new Thread(Convert) { IsBackground = true, Name = "G64ToAsfConverter" };
            thread.Start();
        }

        /// <summary>Stops the work; its end event reports Canceled.</summary>
        public void CancelConversion(bool cancelNow)
        {
            m_cancel = true;
        }

        public void Dispose()
        {
            CancelConversion(true);
        }

        private void Convert()
        {
            ConversionResult result = ConversionResult.Success;
            string message = null;
            Exception error = null;
            try
            {
                string cameraName;
                var frames = G64File.ReadFrames(m_source, out cameraName).ToList();
                if (frames.Count == 0)
                {
                    result = ConversionResult.FailureNoVideo;
                }
                else
                {
                    using (var writer = new AsfWriter(m_destination))
                    {
                        DateTime first = frames[0].Key;
                        int lastPercent = -1;
                        for (int i = 0; i < frames.Count && !m_cancel; i++)
                        {
                            byte[] jpeg = Render(frames[i].Value, frames[i].Key, cameraName);
                            writer.WriteFrame(jpeg, (int)(frames[i].Key - first).TotalMilliseconds);
                            int percent = (i + 1) * 100 / frames.Count;
                            var handler = ProgressChanged;
                            if (percent != lastPercent && handler != null)
                            {
                                lastPercent = percent;
                                handler(this, new ProgressChangedEventArgs(percent, null));
                            }
                        }
                    }
                    if (m_cancel)
                    {
                        File.Delete(m_destination);
                        result = ConversionResult.Canceled;
                    }
                }
            }
            catch (IOException ex)
            {
                result = MediaExporter.IsDiskFull(ex) ? ConversionResult.FailureNotEnoughDiskSpace : ConversionResult.Failure;
                message = ex.Message;
                error = ex;
            }
            catch (Exception ex)
            {
                result = ConversionResult.Failure;
                message = ex.Message;
                error = ex;
            }
            var finished = ConversionFinished;
            if (finished != null)
            {
                finished(this, new ConversionFinishedEventArgs(result, message, error));
            }
        }

        private byte[] Render(byte[] jpeg, DateTime time, string cameraName)
        {
            if (m_profile == OriginalSizeProfile && !m_displayDateTime && !m_writeCameraName)
            {
                return jpeg;
            }
            using (var input = new MemoryStream(jpeg))
            using (var picture = Image.FromStream(input))
            {
                var size = m_profile == SmallProfile ? new Size(320, 240) : picture.Size;
                using (var output = new Bitmap(size.Width, size.Height, PixelFormat.Format24bppRgb))
                {
                    using (var graphics = Graphics.FromImage(output))
                    using (var font = new Font(FontFamily.GenericSansSerif, Math.Max(7, size.Height / 30f)))
                    using (var background = new SolidBrush(Color.Black))
                    using (var foreground = new SolidBrush(Color.White))
                    {
                        graphics.DrawImage(picture, 0, 0, size.Width, size.Height);
                        var lines = new List<string>();
                        if (m_writeCameraName)
                        {
                            lines.Add(cameraName);
                        }
                        if (m_displayDateTime)
                        {
                            lines.Add(time.ToString("yyyy-MM-dd HH:mm:ss 'UTC'", CultureInfo.InvariantCulture));
                        }
                        if (lines.Count > 0)
                        {
                            string text = string.Join("\n", lines);
                            var textSize = graphics.MeasureString(text, font);
                            graphics.FillRectangle(background, 0, size.Height - textSize.Height, textSize.Width, textSize.Height);
                            graphics.DrawString(text, font, foreground, 0, size.Height - textSize.Height);
                        }
                    }
                    using (var stream = new MemoryStream())
                    {
                        output.Save(stream, ImageFormat.Jpeg);
                        return stream.ToArray();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes an ASF file: header (file properties, one Motion JPEG video stream, empty header
    /// extension) and a data object of fixed-size packets, each carrying one fragment of one frame.
    /// </summary>
    internal sealed class AsfWriter : IDisposable
    {
        private const int PacketSize = 4096;
        private const int PacketHeaderSize = 28;
        private static readonly Guid HeaderObject = new Guid("75B22630-668E-11CF-A6D9-00AA0062CE6C");
        private static readonly Guid FilePropertiesObject = new Guid("8CABDCA1-A947-11CF-8EE4-00C00C205365");
        private static readonly Guid StreamPropertiesObject = new Guid("B7DC0791-A9B7-11CF-8EE6-00C00C205365");
        private static readonly Guid HeaderExtensionObject = new Guid("5FBF03B5-A92E-11CF-8EE3-00C00C205365");
        private static readonly Guid HeaderExtensionReserved = new Guid("ABD3D211-A9BA-11CF-8EE6-00C00C205365");
        private static readonly Guid DataObject = new Guid("75B22636-668E-11CF-A6D9-00AA0062CE6C");
        private static readonly Guid VideoMedia = new Guid("BC19EFC0-5B4D-11CF-A8FD-00805F5C442B");
        private static readonly Guid NoErrorCorrection = new Guid("20FB5700-5B55-11CF-A8FD-00805F5C442B");
        private readonly FileStream m_stream;
        private readonly BinaryWriter m_writer;
        private readonly Guid m_fileId = Guid.NewGuid();
        private long m_headerStart, m_dataStart;
        private long m_packets;
        private int m_frames;
        private int m_lastTime;
        private int m_width, m_height;
        private bool m_headerWritten;

        public AsfWriter(string path)
        {
            m_stream = File.Create(path);
            m_writer = new BinaryWriter(m_stream);
        }

        public void WriteFrame(byte[] jpeg, int timeMs)
        {
            if (!m_headerWritten)
            {
                using (var picture = Image.FromStream(new MemoryStream(jpeg)))
                {
                    m_width = picture.Width;
                    m_height = picture.Height;
                }
                WriteHeader();
                m_headerWritten = true;
            }
            int offset = 0;
            while (offset < jpeg.Length)
            {
                int chunk = Math.Min(jpeg.Length - offset, PacketSize - PacketHeaderSize);
                int padding = PacketSize - PacketHeaderSize - chunk;
                m_writer.Write((byte)0x82);              // error correction data: 2 bytes
                m_writer.Write((ushort)0);
                m_writer.Write((byte)0x10);              // length type flags: padding length is a WORD
                m_writer.Write((byte)0x5D);              // property flags: BYTE/DWORD/BYTE/BYTE fields
                m_writer.Write((ushort)padding);
                m_writer.Write((uint)timeMs);            // send time
                m_writer.Write((ushort)0);               // duration
                m_writer.Write((byte)0x81);              // key frame, stream 1
                m_writer.Write((byte)m_frames);          // media object number
                m_writer.Write((uint)offset);            // offset into media object
                m_writer.Write((byte)8);                 // replicated data length
                m_writer.Write((uint)jpeg.Length);       // media object size
                m_writer.Write((uint)timeMs);            // presentation time
                m_writer.Write(jpeg, offset, chunk);
                m_writer.Write(new byte[padding]);
                offset += chunk;
                m_packets++;
            }
            m_frames++;
            m_lastTime = timeMs;
        }

        public void Dispose()
        {
            if (m_headerWritten)
            {
                long end = m_stream.Position;
                // File properties: file size, packets, play and send durations (100 ns units).
                m_stream.Position = m_headerStart + 30 + 24 + 16;
                m_writer.Write((ulong)end);
                m_writer.Write((ulong)DateTime.UtcNow.ToFileTimeUtc());
                m_writer.Write((ulong)m_packets);
                ulong duration = (ulong)(m_lastTime + 1000 / 2) * 10000;
                m_writer.Write(duration);
                m_writer.Write(duration);
                // Data object: size and packet count.
                m_stream.Position = m_dataStart + 16;
                m_writer.Write((ulong)(end - m_dataStart));
                m_stream.Position = m_dataStart + 40;
                m_writer.Write((ulong)m_packets);
                m_stream.Position = end;
            }
            m_writer.Dispose();
        }

        private void WriteHeader()
        {
            const int filePropertiesSize = 104, streamPropertiesSize = 78 + 51, headerExtensionSize = 46;
            m_headerStart = m_stream.Position;
            m_writer.Write(HeaderObject.ToByteArray());
            m_writer.Write((ulong)(30 + filePropertiesSize + streamPropertiesSize + headerExtensionSize));
            m_writer.Write((uint)3);
            m_writer.Write((byte)1);
            m_writer.Write((byte)2);

            m_writer.Write(FilePropertiesObject.ToByteArray());
            m_writer.Write((ulong)filePropertiesSize);
            m_writer.Write(m_fileId.ToByteArray());
            m_writer.Write((ulong)0);                    // file size (set at the end)
            m_writer.Write((ulong)0);                    // creation date (set at the end)
            m_writer.Write((ulong)0);                    // data packets (set at the end)
            m_writer.Write((ulong)0);                    // play duration (set at the end)
            m_writer.Write((ulong)0);                    // send duration (set at the end)
            m_writer.Write((ulong)0);                    // preroll (ms)
            m_writer.Write((uint)0);                     // flags
            m_writer.Write((uint)PacketSize);
            m_writer.Write((uint)PacketSize);
            m_writer.Write((uint)(m_width * m_height * 3 * 8));

            m_writer.Write(StreamPropertiesObject.ToByteArray());
            m_writer.Write((ulong)streamPropertiesSize);
            m_writer.Write(VideoMedia.ToByteArray());
            m_writer.Write(NoErrorCorrection.ToByteArray());
            m_writer.Write((ulong)0);                    // time offset
            m_writer.Write((uint)51);                    // type-specific data length
            m_writer.Write((uint)0);                     // error correction data length
            m_writer.Write((ushort)1);                   // stream number 1
            m_writer.Write((uint)0);
            m_writer.Write((uint)m_width);
            m_writer.Write((uint)m_height);
            m_writer.Write((byte)2);
            m_writer.Write((ushort)40);
            m_writer.Write((uint)40);                    // BITMAPINFOHEADER
            m_writer.Write(m_width);
            m_writer.Write(m_height);
            m_writer.Write((ushort)1);
            m_writer.Write((ushort)24);
            m_writer.Write(new[] { (byte)'M', (byte)'J', (byte)'P', (byte)'G' });
            m_writer.Write((uint)(m_width * m_height * 3));
            m_writer.Write(0);
            m_writer.Write(0);
            m_writer.Write((uint)0);
            m_writer.Write((uint)0);

            m_writer.Write(HeaderExtensionObject.ToByteArray());
            m_writer.Write((ulong)headerExtensionSize);
            m_writer.Write(HeaderExtensionReserved.ToByteArray());
            m_writer.Write((ushort)6);
            m_writer.Write((uint)0);

            m_dataStart = m_stream.Position;
            m_writer.Write(DataObject.ToByteArray());
            m_writer.Write((ulong)0);                    // size (set at the end)
            m_writer.Write(m_fileId.ToByteArray());
            m_writer.Write((ulong)0);                    // packets (set at the end)
            m_writer.Write((ushort)0x0101);
        }
    }
}
