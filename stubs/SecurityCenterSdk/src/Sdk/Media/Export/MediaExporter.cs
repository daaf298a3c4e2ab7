// Stand-in for the Security Center SDK (Lantedor.Sdk.Media.Export.MediaExporter): exports a camera's
// recorded video for a time range into a .g64 file (the stand-in's own format, see G64File), on a
// background thread, reporting the file, the progress and the result.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Lantedor.Sdk.Entities;

namespace Lantedor.Sdk.Media.Export
{
    public class MediaExporter : IDisposable
    {
        /// <summary>Frames per second written (at most the camera's frame rate).</summary>
        private const double ExportFrameRate = 2;
        private Camera m_camera;
        private List<Guid> m_sources;
        private volatile bool m_cancel;

        public event EventHandler<ExportStartedEventArgs> ExportStarted;

        public event EventHandler<ExportStatisticsEventArgs> StatisticsReceived;

        public event EventHandler<ExportEndedEventArgs> ExportEnded;

        /// <param name="sources">Archivers to export from (empty: any); each must record the camera.</param>
        public void Initialize(IEngine engine, Guid camera, Guid playbackId, Guid user, List<Guid> sources)
        {
            if (engine == null)
            {
                throw new ArgumentNullException("engine");
            }
            m_camera = engine.GetEntity(camera) as Camera;
            m_sources = sources ?? new List<Guid>();
        }

        /// <summary>Starts writing the video of <paramref name="range"/> into a new file in <paramref name="outputFolder"/>.</summary>
        public void BeginExport(DateTimeRange range, string outputFolder, bool transferWatermarks)
        {
            m_cancel = false;
            var thread = new Thread(() => Export(range, outputFolder)) { IsBackground = true, Name = "MediaExporter" };
            thread.Start();
        }

        /// <summary>Stops the work; its end event reports Canceled.</summary>
        public void CancelExport(bool cancelNow)
        {
            m_cancel = true;
        }

        public void Dispose()
        {
            CancelExport(true);
        }

        private void Export(DateTimeRange range, string outputFolder)
        {
            var camera = m_camera;
            if (camera == null)
            {
                End(ExportResults.Invalid, "Unknown camera", null);
                return;
            }
            if (m_sources.Any(source => !camera.SourceArchivers.Contains(source)))
            {
                End(ExportResults.DataUnavailable, "The camera is not recorded by the given archiver", null);
                return;
            }
            if (range == null || range.EndTime <= range.StartTime)
            {
                End(ExportResults.Invalid, "The range is empty", null);
                return;
            }
            var archive = camera.ArchiveRange;
            DateTime start = Max(range.StartTime.ToUniversalTime(), archive.StartTime);
            DateTime end = Min(range.EndTime.ToUniversalTime(), archive.EndTime);
            if (end <= start)
            {
                End(ExportResults.DataUnavailable, "No video recorded in the range", null);
                return;
            }
            string path = null;
            try
            {
                Directory.CreateDirectory(outputFolder);
                string name = new string(camera.Name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
                path = Path.Combine(outputFolder, string.Format("{0} {1:yyyy-MM-dd HH-mm-ss}.g64", name, start));
                var started = ExportStarted;
                if (started != null)
                {
                    started(this, new ExportStartedEventArgs(path));
                }
                var step = TimeSpan.FromSeconds(1 / Math.Min(ExportFrameRate, camera.FrameRate));
                long total = Math.Max(1, (end - start).Ticks / step.Ticks);
                long written = 0;
                int lastPercent = -1;
                using (var file = G64File.Create(path, camera))
                {
                    for (DateTime time = start; time <= end; time += step)
                    {
                        if (m_cancel)
                        {
                            break;
                        }
                        file.WriteFrame(time, camera.GetJpegFrame(time, false));
                        int percent = (int)Math.Min(100, ++written * 100 / total);
                        var statistics = StatisticsReceived;
                        if (percent != lastPercent && statistics != null)
                        {
                            lastPercent = percent;
                            statistics(this, new ExportStatisticsEventArgs(percent));
                        }
                    }
                }
                if (m_cancel)
                {
                    File.Delete(path);
                    End(ExportResults.Canceled, null, null);
                    return;
                }
                End(ExportResults.Success, null, null);
            }
            catch (IOException ex)
            {
                DeleteQuietly(path);
                End(IsDiskFull(ex) ? ExportResults.NotEnoughDiskSpace : ExportResults.Invalid, ex.Message, ex);
            }
            catch (Exception ex)
            {
                DeleteQuietly(path);
                End(ExportResults.Invalid, ex.Message, ex);
            }
        }

        internal static bool IsDiskFull(IOException ex)
        {
            // ERROR_DISK_FULL / ERROR_HANDLE_DISK_FULL
            int code = ex.HResult & 0xffff;
            return code == 0x70 || code == 0x27;
        }

        private static void DeleteQuietly(string path)
        {
            try
            {
                if (path != null && File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (IOException)
            {
            }
        }

        private void End(ExportResults results, string message, Exception exception)
        {
            var ended = ExportEnded;
            if (ended != null)
            {
                ended(this, new ExportEndedEventArgs(results, message, exception));
            }
        }

        private static DateTime Max(DateTime a, DateTime b) { return a > b ? a : b; }

        private static DateTime Min(DateTime a, DateTime b) { return a < b ? a : b; }
    }

    /// <summary>
    /// The .g64 file of the stand-in: "G64S", the camera's guid (16 bytes) and name (length-prefixed
    /// UTF-8), then one record per frame: UTC ticks (8 bytes), JPEG length (4 bytes), JPEG bytes.
    /// </summary>
    internal sealed class G64File : IDisposable
    {
        private static readonly byte[] Magic = Encoding.ASCII.GetBytes("G64S");
        private readonly BinaryWriter m_writer;

        private G64File(BinaryWriter writer)
        {
            m_writer = writer;
        }

        public static G64File Create(string path, Camera camera)
        {
            var writer = new BinaryWriter(File.Create(path));
            writer.Write(Magic);
            writer.Write(camera.Guid.ToByteArray());
            writer.Write(camera.Name);
            return new G64File(writer);
        }

        public void WriteFrame(DateTime time, byte[] jpeg)
        {
            m_writer.Write(time.ToUniversalTime().Ticks);
            m_writer.Write(jpeg.Length);
            m_writer.Write(jpeg);
        }

        /// <summary>The frames of a .g64 file, in order: time (UTC) and JPEG.</summary>
        public static IEnumerable<KeyValuePair<DateTime, byte[]>> ReadFrames(string path, out string cameraName)
        {
            var reader = new BinaryReader(File.OpenRead(path));
            if (!reader.ReadBytes(4).SequenceEqual(Magic))
            {
                reader.Dispose();
                throw new InvalidDataException(path + " is not a .g64 file");
            }
            reader.ReadBytes(16);
            cameraName = reader.ReadString();
            return ReadRecords(reader);
        }

        private static IEnumerable<KeyValuePair<DateTime, byte[]>> ReadRecords(BinaryReader reader)
        {
            using (reader)
            {
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    var time = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
                    int length = reader.ReadInt32();
                    yield return new KeyValuePair<DateTime, byte[]>(time, reader.ReadBytes(length));
                }
            }
        }

        public void Dispose()
        {
            m_writer.Dispose();
        }
    }
}
