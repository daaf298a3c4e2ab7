/*
 * Keeps the same bounded, XML-persisted upload queue as CrashReporter, but reads its settings from
 * an IHockeyAppDataProvider dependency and can restart its upload chain. m_uploadRunning, read and
 * written under the list lock, records that a chain is running or waiting on a retry delay. The
 * constructor sets it before starting the first chain, and an empty queue or an unexpected error
 * clears it. ReportLatestCrash starts a new chain only when the flag is clear. Each post also
 * carries a userID field, a 400 reply counts as delivered, and each delivery is followed by a
 * SendCrash call on the tracker when the tracker is present and enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.IoC;

namespace Lantedor.Mobile.Core.Tracking
{
	public class HockeyAppCrashReporter : ICrashReporter, IDisposable
	{
		public readonly string HockeyAppCrashUrl;

		private readonly FatalCrashesList m_crashesList;
		private const int MaxPendingCrashReports = 10;
		/// <summary>
		/// UploadHockeyAppCrash fills placeholders 0 to 6 with the app name, version, OS,
		/// manufacturer, model, crash time and details, in that order.
		/// </summary>
		private readonly string m_postDataFormat = "Package: {0}\r\n" + "Version: {1}\r\n" + "OS: {2}\r\n" + "Manufacturer: {3}\r\n" + "Model: {4}\r\n" + "Date: {5}\r\n" + "\r\n" + "{6}";

		private readonly ITrackerServiceManager m_tracker;

		/// <summary>
		/// The count is compared with the provider's MaxConsecutivePostingFailures using &lt;=. If
		/// that limit is 15, up to 16 retries use StandardPeriodicPosting before
		/// LongPeriodicPosting takes over.
		/// </summary>
		private int m_consecutivePostingFailures;
		private bool m_disposed;
		private bool m_uploadRunning;
		private Lazy<ILogger> m_lazyLogger;
		/// <summary>
		/// The constructor copies UserId from the provider once, and every post sends this copy.
		/// </summary>
		private string m_lazyUserId;

		private ILogger Logger => m_lazyLogger.Value;

		[Dependency]
		private IPersistentStore PersistentStore { get; set; }

		[Dependency]
		private IHockeyAppDataProvider HockeyAppDataProvider { get; set; }

		public HockeyAppCrashReporter(ITrackerServiceManager tracker)
		{
			// This must run first, because the lines below read HockeyAppDataProvider and
			// PersistentStore.
			DependencyBuilderExtensions.ResolveAllDependencies(this);

			m_tracker = tracker;
			HockeyAppCrashUrl = $"https://sdk.hockeyapp.net/api/2/apps/{HockeyAppDataProvider.HockeyAppId}/crashes";

			m_lazyLogger = new Lazy<ILogger>(() => DependencyResolver.Container.Resolve<ILogger>());

			m_lazyUserId = HockeyAppDataProvider.UserId;

			var serializedCrashesList = PersistentStore.Load<string>(HockeyAppDataProvider.FatalCrashesPersistenceKey);
			try
			{
				m_crashesList = !string.IsNullOrEmpty(serializedCrashesList) ? FatalCrashesList.Deserialize(serializedCrashesList) : new FatalCrashesList();
			}
			catch (Exception exception)
			{
				Logger.TraceError("Lantedor.Sollarel.Android.Tracking.CrashReporter encountered an error while deserializing persisted crash list\r\n{0}", exception.ToString());
				m_crashesList = new FatalCrashesList();
			}

			// The flag is set before Task.Run, so a ReportLatestCrash call that arrives before the
			// first step runs does not start a second chain.
			m_uploadRunning = true;
			Task.Run(() => UploadHockeyAppCrash());
		}

		public void Dispose()
		{
			m_disposed = true;
		}

		/// <summary>
		/// This method only stores and saves the record. Unlike ReportLatestCrash it never starts a
		/// chain, so the record waits for a chain that is already running or for a later instance.
		/// </summary>
		public void ReportFatalException(Exception ex)
		{
			var crash = new FatalCrash
			{
				VersionCode = HockeyAppDataProvider.AppVersion,
				OsVersion = HockeyAppDataProvider.OsVersion,
				CrashDetails = ex.ToString(),
				UtcCrashTime = DateTime.UtcNow
			};
			lock (m_crashesList)
			{
				m_crashesList.Enqueue(crash);
				if (m_crashesList.Count > MaxPendingCrashReports)
					m_crashesList.Dequeue();

				PersistCrashList();
			}
		}

		/// <summary>
		/// crashData must not be null, because its members are read directly. The record keeps the
		/// crash's own UtcCrashTime rather than the current time.
		/// </summary>
		public void ReportLatestCrash(CrashData crashData)
		{
			var crash = new FatalCrash
			{
				VersionCode = HockeyAppDataProvider.AppVersion,
				OsVersion = HockeyAppDataProvider.OsVersion,
				CrashDetails = crashData.CrashDetails,
				UtcCrashTime = crashData.UtcCrashTime
			};
			lock (m_crashesList)
			{
				m_crashesList.Enqueue(crash);
				if (m_crashesList.Count > MaxPendingCrashReports)
					m_crashesList.Dequeue();

				PersistCrashList();

				// The check and the set share one lock with the Peek that clears the flag. A
				// record added after the chain found the queue empty therefore always starts a new
				// chain, and two concurrent calls cannot both start one.
				if (m_uploadRunning)
					return;
				m_uploadRunning = true;
			}

			// A new upload chain starts only when no chain is running or waiting.
			Task.Run(() => UploadHockeyAppCrash());
		}

		private void PersistCrashList()
		{
			var serializedCrashesList = m_crashesList.Serialize();
			PersistentStore.Save(HockeyAppDataProvider.FatalCrashesPersistenceKey, serializedCrashesList);
		}

		private void UploadHockeyAppCrash()
		{
			// A disposed instance returns without clearing m_uploadRunning, so after Dispose
			// ReportLatestCrash never starts another chain.
			if (m_disposed) return;

			try
			{
				FatalCrash crash;
				lock (m_crashesList)
				{
					crash = m_crashesList.Peek();
					if (crash == null)
						m_uploadRunning = false;
				}

				if (crash != null)
				{

					var postDataRaw = string.Format(m_postDataFormat,
						HockeyAppDataProvider.AppName,
						crash.VersionCode,
						crash.OsVersion,
						HockeyAppDataProvider.DeviceManufacturer,
						HockeyAppDataProvider.DeviceModel,
						crash.UtcCrashTime,
						crash.CrashDetails);

					bool crashReported = false;
					try
					{
						// The post sends two form fields, userID and raw, each URL-encoded so that
						// an & or = inside the text cannot split the fields.
						var postData = $"userID={WebUtility.UrlEncode(m_lazyUserId)}&raw={WebUtility.UrlEncode(postDataRaw)}";

						using (var httpClientProxy = DependencyResolver.Container.Resolve<IHttpClientProxy>())
						{
							httpClientProxy.RequestHeaders = new Dictionary<string, IEnumerable<string>> { { "Content-Type", new[] { @"application/x-www-form-urlencoded" } } };
							var responseInformation = httpClientProxy.PostAsync(new Uri(HockeyAppCrashUrl), Encoding.UTF8.GetBytes(postData)).Result;
							crashReported = responseInformation.StatusCode == HttpStatusCode.OK || responseInformation.StatusCode == HttpStatusCode.Created;

							if (!crashReported)
							{
								// A 400 reply is treated as delivered, so the record is dropped
								// instead of being retried without end. It is logged as
								// information, not as an error.
								if (responseInformation.StatusCode == HttpStatusCode.BadRequest)
								{
									crashReported = true;
									Logger.TraceInformation("HockeyApp service returned HTTP Status code {0} which most likely indicates that a Lantedor Operator has changed the HockeyApp's portal setting to stop accepting crash reports on the currently executing version", responseInformation.StatusCode);
								}
								else
								{
									Logger.TraceError("HockeyApp service returned HTTP Status code: {0}", responseInformation.StatusCode);
								}
							}
						}
					}
					catch (Exception ex)
					{
						Logger.TraceError("Error encountered while reporting crash to HockeyApp service\r\n{0}", ex.ToString());
					}

					if (crashReported)
					{
						lock (m_crashesList)
						{
							m_crashesList.Dequeue();
							PersistCrashList();
						}

						// The tracker is notified after every delivery, including the 400 case. A
						// null tracker is skipped.
						if (m_tracker?.IsEnabled ?? false)
						{
							m_tracker?.SendCrash();
						}
						Task.Run(() => UploadHockeyAppCrash());
					}
					else if (m_consecutivePostingFailures <= HockeyAppDataProvider.MaxConsecutivePostingFailures)
					{
						m_consecutivePostingFailures++;
						// m_uploadRunning stays true while the retry waits, so ReportLatestCrash
						// does not start a duplicate chain.
						Task.Delay(HockeyAppDataProvider.StandardPeriodicPosting)
							.ContinueWith(t => UploadHockeyAppCrash());
					}
					else
					{
						Task.Delay(HockeyAppDataProvider.LongPeriodicPosting)
							.ContinueWith(t => UploadHockeyAppCrash());
					}
				}
			}
			catch
			{
				// An unexpected error ends the chain. Clearing the flag lets the next
				// ReportLatestCrash start a new one.
				lock (m_crashesList)
					m_uploadRunning = false;
			} // We're done, just ignore
		}

		[XmlRoot("FatalCrash", IsNullable = false)]
		public class FatalCrash
		{
			[XmlIgnore]
			public string CrashDetails
			{
				get
				{
					return WebUtility.UrlDecode(CrashDetailsForSerialization ?? string.Empty);
				}
				set
				{
					// For example, "a b\r\n" is stored as "a+b%0D%0A", and null is stored as an
					// empty string.
					CrashDetailsForSerialization = WebUtility.UrlEncode(value ?? string.Empty);
				}
			}

			/// <summary>
			/// This property holds already-encoded text for XmlSerializer. Raw text assigned here
			/// would be changed by the getter's decoding.
			/// </summary>
			[XmlElement("CrashDetails")]
			public string CrashDetailsForSerialization { get; set; }

			[XmlElement("OsVersion")]
			public string OsVersion { get; set; }

			[XmlElement("UtcCrashTime")]
			public DateTime UtcCrashTime { get; set; }

			[XmlElement("VersionCode")]
			public string VersionCode { get; set; }

			public FatalCrash()
			{
				VersionCode = string.Empty;
				OsVersion = string.Empty;
				CrashDetailsForSerialization = string.Empty;
			}
		}

		[XmlRoot("FatalCrashesList", IsNullable = false)]
		public class FatalCrashesList
		{
			[XmlIgnore]
			public int Count
			{
				get
				{
					return m_crashesList.Count();
				}
			}

			[XmlArray("FatalCrashes")]
			[XmlArrayItem(typeof(FatalCrash), ElementName = "CrashOccurence")]
			public FatalCrash[] CrashesListForSerialization
			{
				get
				{
					return m_crashesList.ToArray();
				}
				set
				{
					// The setter replaces all contents. A null value makes AddRange throw after
					// the list has been cleared.
					m_crashesList.Clear();
					m_crashesList.AddRange(value);
				}
			}

			private readonly List<FatalCrash> m_crashesList = new List<FatalCrash>();

			public static FatalCrashesList Deserialize(string from)
			{
				return SerializationHelper.ParseXml<FatalCrashesList>(from, SerializerType.Xml);
			}

			public FatalCrash Dequeue()
			{
				if (m_crashesList.Any())
				{
					var output = m_crashesList.First();
					m_crashesList.RemoveAt(0);
					return output;
				}
				return null;
			}

			public void Enqueue(FatalCrash newCrash)
			{
				m_crashesList.Add(newCrash);
			}

			public FatalCrash Peek()
			{
				return (m_crashesList.Any()) ? m_crashesList.First() : null;
			}

			public string Serialize()
			{
				return SerializationHelper.ToXml(this, SerializerType.Xml).ToString();
			}
		}
	}
}
