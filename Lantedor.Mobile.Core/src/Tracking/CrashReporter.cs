/*
 * Keeps a bounded queue of fatal-crash records, saved as XML in the persistent store under a key
 * the caller supplies, and uploads them one at a time to the HockeyApp crash endpoint. The
 * constructor loads the saved list, or starts with an empty one if the saved list cannot be
 * parsed, and then starts an upload chain on the thread pool. ReportFatalException appends a
 * record and saves the list again. UploadHockeyAppCrash posts the oldest record and removes it
 * only after a 200 or 201 reply, then schedules itself: at once after a success, or after a delay
 * after a failure. Both paths share the list and lock on it. An empty queue ends the chain, and
 * Dispose stops it at its next step.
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
	public class CrashReporter : IDisposable
	{
		/// <summary>
		/// The failure count starts at 0 and is compared with &lt;=, so up to 16 retries use the
		/// short delay before every later one uses the long delay.
		/// </summary>
		private const int MaxConsecutivePostingFailures = 15;
		private const int MaxPendingCrashReports = 10;

		public readonly string HockeyAppCrashUrl;
		public readonly string HockeyAppId;
		/// <summary>
		/// These are millisecond delays given to Task.Delay. The defaults are 300,000 (5 minutes)
		/// and 21,600,000 (6 hours).
		/// </summary>
		private readonly int InitialFatalCrashPeriodicPosting;
		private readonly int LongFatalCrashPeriodicPosting;
		private readonly string m_appVersion;
		/// <summary>
		/// The reporting thread and the upload chain both use this list, and every read or change
		/// of it happens under a lock on this object.
		/// </summary>
		private readonly FatalCrashesList m_crashesList;
		private readonly string m_deviceManufacturer;
		private readonly string m_deviceModel;
		private readonly string m_fatalCrashesPersistenceKey;
		private readonly string m_osVersion;
		private readonly string m_packageName;

		private int m_consecutivePostingFailures;
		private bool m_disposed;
		private Lazy<ILogger> m_lazyLogger;

		private ILogger Logger => m_lazyLogger.Value;

		[Dependency]
		private IPersistentStore PersistentStore { get; set; }

		public CrashReporter(string hockeyAppId, string packageName, string appVersion, string osVersion, string deviceManufacturer, string deviceModel, string fatalCrashesPersistenceKey, int initialFatalCrashPeriodicPosting = 5 * 60 * 1000, int longFatalCrashPeriodicPosting = 6 * 60 * 60 * 1000)
		{
			// This must run before the PersistentStore.Load call below, which reads the
			// [Dependency] property.
			DependencyBuilderExtensions.ResolveAllDependencies(this);

			InitialFatalCrashPeriodicPosting = initialFatalCrashPeriodicPosting;
			LongFatalCrashPeriodicPosting = longFatalCrashPeriodicPosting;
			m_fatalCrashesPersistenceKey = fatalCrashesPersistenceKey;

			HockeyAppId = hockeyAppId;
			HockeyAppCrashUrl = $"https://sdk.hockeyapp.net/api/2/apps/{HockeyAppId}/crashes";

			m_lazyLogger = new Lazy<ILogger>(() => DependencyResolver.Container.Resolve<ILogger>());

			var serializedCrashesList = PersistentStore.Load<string>(m_fatalCrashesPersistenceKey);
			try
			{
				m_crashesList = !string.IsNullOrEmpty(serializedCrashesList) ? FatalCrashesList.Deserialize(serializedCrashesList) : new FatalCrashesList();
			}
			catch (Exception exception)
			{
				// A saved list that cannot be parsed is logged and replaced by an empty list in
				// memory. The stored string stays in the store until the next PersistCrashList
				// overwrites it.
				Logger.TraceError("Lantedor.Sollarel.Android.Tracking.CrashReporter encountered an error while deserializing persisted crash list\r\n{0}", exception.ToString());
				m_crashesList = new FatalCrashesList();
			}

			m_packageName = packageName;
			m_appVersion = appVersion;
			m_osVersion = osVersion;
			m_deviceManufacturer = deviceManufacturer;
			m_deviceModel = deviceModel;

			// The chain starts only after every field is set, because the upload step reads the
			// package, device and version fields from a background thread.
			Task.Run(() => UploadHockeyAppCrash());
		}

		public void Dispose()
		{
			m_disposed = true;
		}

		public void ReportFatalException(Exception ex)
		{
			var crash = new FatalCrash
			{
				VersionCode = m_appVersion,
				OsVersion = m_osVersion,
				CrashDetails = ex.ToString(),
				UtcCrashTime = DateTime.UtcNow
			};
			// Each call adds one record, so the count can pass MaxPendingCrashReports by at most
			// one. A single Dequeue then brings it back: an 11th record drops the oldest and
			// leaves 10.
			lock (m_crashesList)
			{
				m_crashesList.Enqueue(crash);
				if (m_crashesList.Count > MaxPendingCrashReports)
					m_crashesList.Dequeue();

				PersistCrashList();
			}
		}

		private void PersistCrashList()
		{
			var serializedCrashesList = m_crashesList.Serialize();
			PersistentStore.Save(m_fatalCrashesPersistenceKey, serializedCrashesList);
		}

		private void UploadHockeyAppCrash()
		{
			if (m_disposed) return;

			try
			{
				FatalCrash crash;
				// Only the Peek is locked. The post below runs without the lock, so a slow network
				// call does not hold up reporting.
				lock (m_crashesList)
					crash = m_crashesList.Peek();

				if (crash != null)
				{
					var postDataRaw =
						$"Package: {m_packageName}\r\n" +
						$"Version: {crash.VersionCode}\r\n" +
						$"OS: {crash.OsVersion}\r\n" +
						$"Manufacturer: {m_deviceManufacturer}\r\n" +
						$"Model: {m_deviceModel}\r\n" +
						$"Date: {crash.UtcCrashTime}\r\n" +
						$"\r\n" +
						crash.CrashDetails;
					bool crashReported = false;
					try
					{
						var postData = $"raw={WebUtility.UrlEncode(postDataRaw)}";

						using (var httpClientProxy = DependencyResolver.Container.Resolve<IHttpClientProxy>())
						{
							httpClientProxy.RequestHeaders = new Dictionary<string, IEnumerable<string>> { { "Content-Type", new[] { @"application/x-www-form-urlencoded" } } };
							// .Result blocks this thread-pool thread until the post finishes. A
							// faulted post throws here and is caught below as a failed attempt.
							var responseInformation = httpClientProxy.PostAsync(new Uri(HockeyAppCrashUrl), Encoding.UTF8.GetBytes(postData)).Result;
							// Only 200 and 201 count as delivered. Any other status keeps the
							// record queued for a retry.
							crashReported = responseInformation.StatusCode == HttpStatusCode.OK || responseInformation.StatusCode == HttpStatusCode.Created;

							if (!crashReported)
								Logger.TraceError("HockeyApp service returned HTTP Status code: {0}", responseInformation.StatusCode);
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

						// After a success the next record is tried at once, so a backlog drains
						// without waiting.
						Task.Run(() => UploadHockeyAppCrash());
					}
					else if (m_consecutivePostingFailures <= MaxConsecutivePostingFailures)
					{
						m_consecutivePostingFailures++;
						Task.Delay(InitialFatalCrashPeriodicPosting)
							.ContinueWith(t => UploadHockeyAppCrash());
					}
					else
					{
						// Once the short retries are used up, every further attempt waits the long
						// delay.
						Task.Delay(LongFatalCrashPeriodicPosting)
							.ContinueWith(t => UploadHockeyAppCrash());
					}
				}
			}
			catch
			{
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
					// For example, "a b\r\n" is stored as "a+b%0D%0A". A null value is stored as
					// an empty string.
					CrashDetailsForSerialization = WebUtility.UrlEncode(value ?? string.Empty);
				}
			}

			/// <summary>
			/// This property holds URL-encoded text that XmlSerializer writes as-is. Raw text
			/// assigned here would be changed by the getter's decoding.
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

		/// <summary>
		/// Records keep their arrival order: Enqueue appends, and Peek and Dequeue work on the
		/// first record, returning null when the list is empty.
		/// </summary>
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
					// the list has already been cleared.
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
