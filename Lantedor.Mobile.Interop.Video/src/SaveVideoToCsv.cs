/*
 * Samples video converter and streamer statistics about every ten seconds and appends them as rows
 * to two CSV files in the installation path. Initialize builds the file paths, Activate takes the
 * time-consuming queue and both command ports and registers OnTimer on the timer port, and the
 * debug command SaveVideosToCsvStart toggles sampling and arms the first timer, so it relies on
 * Activate having run. Each tick is a one-shot timer that OnTimer re-arms only while m_running
 * stays true.
 */
using System;
using System.Collections.Generic;
using Lantedor.Mobile.Common;
using Lantedor.Sdk;
using System.IO;
using System.Globalization;
using Lantedor.Diagnostics.Logging;
using Lantedor;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Interop.SecurityCenter;
using Lantedor.Mobile.Interop.Interfaces;

namespace Lantedor.Mobile.Interop.Video
{
	internal class SaveVideoToCsv : IVideoSubWorkflow, System.IDisposable
	{
		private const string ConverterCsvHeader = "Time,CameraId,CameraName,CounterReceivedFramesPerSecond,CounterSentFramesPerSecond,CountReceivedKiloBytesPerSecond,CountSentKiloBytesPerSecond,State,StreamingPortsCount";
		private const string ConverterFormat = "{0},{1},{2},{3},{4},{5},{6},{7}";
		private const string StreamerCsvHeader = "Time,CameraId,UserName,SessionId,CounterFramesPerSecond,CountKiloBytesPerSecond";
		private const string StreamerFormat = "{0},{1},{2},{3},{4},{5}";
		/// <summary>
		/// The next tick is armed only after a sample finishes, so this is the gap between samples
		/// rather than a fixed period.
		/// </summary>
		private readonly TimeSpan m_interval;
		private readonly MessagePort<DateTime> m_timerPort = new MessagePort<DateTime>();
		private bool m_running;
		private MessagePort<GetAllVideoSourcesCommand> m_getAllVideoSourcesPort;
		/// <summary>
		/// True while a timer message is pending; OnTimer clears it on entry and sets it again when
		/// it re-arms.
		/// </summary>
		private bool m_timerActivated;
		private string m_csvConverterFile;
		private string m_csvStreamerFile;
		private bool m_initOk;
		private ILogger m_logger;
		private MessageQueue m_queue;
		private MessagePort<GetAllVideoStreamersCommand> m_getAllVideoStreamersPort;

		public SaveVideoToCsv()
		{
			this.m_logger = GlobalLogManager.CreateInstanceLogger(this, "SaveVideoToCsv");
			this.m_interval = new TimeSpan(0, 0, 0, 10);
		}

		public void Dispose()
		{
			if (this.m_logger != null)
			{
				this.m_logger.Dispose();
				this.m_logger = null;
			}
			GC.SuppressFinalize(this);
		}

		private IEnumerator<MessageTask> OnTimer(DateTime dateTime)
		{
			// Cleared first so that if sampling has stopped, the chain ends with the flag false
			// and the next start arms a fresh timer.
			this.m_timerActivated = false;
			if (this.m_running)
			{
				GetAllVideoSourcesCommand command = new GetAllVideoSourcesCommand();
				this.m_getAllVideoSourcesPort.Post(command);
				// Yields until the command has a result; m_running is checked again after each
				// wait because a stop can arrive in the meantime.
				yield return command.Wait();
				try
				{
					this.UpdateCsvConverter(command.Result, DateTime.Now);
				}
				catch (Exception exc)
				{
					// A failed write is logged and swallowed, so the streamer sample and the
					// re-arm still go ahead.
					this.m_logger.TraceError(exc);
				}
				if (this.m_running)
				{
					GetAllVideoStreamersCommand commandStream = new GetAllVideoStreamersCommand();
					this.m_getAllVideoStreamersPort.Post(commandStream);
					yield return commandStream.Wait();
					try
					{
						this.UpdateCsvStreamer(commandStream.Result, DateTime.Now);
					}
					catch (Exception exc)
					{
						this.m_logger.TraceError(exc);
					}
					if (this.m_running)
					{
						// Re-armed only after both samples are written, so two ticks never run at
						// once.
						MessageDispatcher.ActivateTimer(this.m_queue, this.m_interval, this.m_timerPort);
						this.m_timerActivated = true;
					}
				}
			}
		}

		public void Activate(IPortManager ports)
		{
			this.m_queue = ports.TimeConsumingQueue;
			this.m_getAllVideoSourcesPort = ports.Get<GetAllVideoSourcesCommand>();
			this.m_getAllVideoStreamersPort = ports.Get<GetAllVideoStreamersCommand>();
			// Each DateTime posted to the timer port starts OnTimer as an iterator on the
			// time-consuming queue.
			MessageDispatcher.ActivateHandlers(this.m_queue, MessageHandler.Iterator <DateTime> (this.m_timerPort, this.OnTimer));
		}

		public void Initialize(IEngine engine, IPortManager ports, string installationPath, ServerFarmConfiguration serverConfig)
		{
			try
			{
				this.m_csvConverterFile = Path.Combine(installationPath, "VideoConverter.csv");
				this.m_csvStreamerFile = Path.Combine(installationPath, "VideoStreamer.csv");
				// SaveVideosToCsvStart refuses to run unless this is true; Path.Combine throws
				// when installationPath is null, which leaves it false.
				this.m_initOk = true;
			}
			catch (Exception ex)
			{
				this.m_initOk = false;
				this.m_logger.TraceError(ex, "SaveVideoToCsv can't be activated");
			}
		}

		[DebugMethod(DisplayName = "SaveVideosToCsvStart/Stop"), UserCommand("Mobile")]
		[System.Diagnostics.DebuggerNonUserCode]
		public void SaveVideosToCsvStart()
		{
			if (this.m_initOk)
			{
				// A call while running only clears the flag; the pending tick then sees it false
				// and ends the chain without writing.
				if (this.m_running)
				{
					DebugMethodContext.Output.AppendLine("Stopping the save to CSV");
					this.m_running = false;
				}
				else
				{
					DebugMethodContext.Output.AppendLine("Starting to save CSV...");
					this.m_running = true;
					// A tick from an earlier run may still be pending; it will see m_running true
					// again and carry on, so arming here would start a second chain.
					if (!this.m_timerActivated)
					{
						MessageDispatcher.ActivateTimer(this.m_queue, this.m_interval, this.m_timerPort);
						this.m_timerActivated = true;
					}
				}
			}
			else
			{
				DebugMethodContext.Output.AppendLine("Can't running properly due to initialization problem. See error logs");
			}
		}

		private void UpdateCsvConverter(VideoSourceData[] converterResults, DateTime retrievingTime)
		{
			if (this.m_running)
			{
				// Checked before opening because the append-mode StreamWriter creates a missing
				// file, so the header goes only into a new file.
				bool csvHeadExist = File.Exists(this.m_csvConverterFile);
				using (StreamWriter alreadyHaveHeader = new StreamWriter(this.m_csvConverterFile, true))
				{
					if (!csvHeadExist)
					{
						alreadyHaveHeader.WriteLine("Time,CameraId,CameraName,CounterReceivedFramesPerSecond,CounterSentFramesPerSecond,CountReceivedKiloBytesPerSecond,CountSentKiloBytesPerSecond,State,StreamingPortsCount");
					}
					VideoSourceData[] array = converterResults;
					foreach (VideoSourceData data in array)
					{
						// Invariant culture prints decimals with a period, so a value can't add a
						// comma that would split a column; every row of one sample shares
						// retrievingTime.
						alreadyHaveHeader.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5},{6},{7},{8}", new object[]
						{
							retrievingTime,
							data.CameraId,
							data.CameraName,
							data.CounterReceivedFramesPerSecond,
							data.CounterSentFramesPerSecond,
							data.CountReceivedKiloBytesPerSecond,
							data.CountSentKiloBytesPerSecond,
							data.State,
							data.StreamersCount
						}));
					}
				}
			}
		}

		private void UpdateCsvStreamer(VideoStreamerData[] streamerResults, DateTime retrievingTime)
		{
			// Same steps as UpdateCsvConverter, with one row per streaming session, including its
			// user name and session id.
			if (this.m_running)
			{
				bool csvHeadExist = File.Exists(this.m_csvStreamerFile);
				using (StreamWriter alreadyHaveHeader = new StreamWriter(this.m_csvStreamerFile, true))
				{
					if (!csvHeadExist)
					{
						alreadyHaveHeader.WriteLine("Time,CameraId,UserName,SessionId,CounterFramesPerSecond,CountKiloBytesPerSecond");
					}
					VideoStreamerData[] array = streamerResults;
					foreach (VideoStreamerData data in array)
					{
						alreadyHaveHeader.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5}", new object[]
						{
							retrievingTime,
							data.CameraId,
							data.UserName,
							data.SessionId,
							data.CounterFramesPerSecond,
							data.CountKiloBytesPerSecond
						}));
					}
				}
			}
		}
	}
}
