using Lantedor.Mobile.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Util;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Core.Common;

namespace Lantedor.Sollarel.Android.Core
{
	/// <summary>
	/// The object relay service is intended to pass complex objects around in a convenient way, readily available across
	/// the different layers of the application. One pattern will be to register an object on one end, for example, on the 
	/// navigation layer, then retrieve it on the other end, in the associated view model or view.
	/// 
	/// Each object is maintained a specific period of time after which it will be automatically deleted and garbage 
	/// collected if it was never retrieved.
	/// 
	/// Since only reference types are allowed, the objects are not copied along the way.
	/// </summary>
	public class ObjectRelay : IObjectRelay
	{
		/// <summary>
		/// Each key maps to its object and its own one-shot expiry timer. The dictionary also
		/// serves as the lock for every access, including disposal and timer callbacks.
		/// </summary>
		private readonly Dictionary<string, Tuple<object, Timer>> m_dictRelayedObjects = new Dictionary<string, Tuple<object, Timer>>();
		private bool m_disposed;

		/// <summary>
		/// Override Dispose so that we can take up all the slack if the user doesn't call Dispose as required.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~ObjectRelay()
		{
			Dispose(false);
		}

		/// <summary>
		/// Dispose method called by both Dispose() and the destructors.
		/// </summary>
		private void Dispose(bool disposing)
		{
			// The finalizer path only sets the flag and leaves timers alone, because they may
			// already have been finalized.
			lock (m_dictRelayedObjects)
			{
				if (m_disposed)
					return;

				m_disposed = true;

				if (disposing)
				{
					// dispose all the timers that we own
					m_dictRelayedObjects.Values.ForEach(val =>
					{
						val.Item2?.Dispose();
					});

					m_dictRelayedObjects.Clear();
				}
			}
		}

		/// <summary>
		/// This delegate is used to timeout entries of unretrieved objects.
		/// </summary>
		private void OnTtlExpiration(object state)
		{
			try
			{
				var strKey = state as string;

				lock (m_dictRelayedObjects)
				{
					// The entry may already have been retrieved, so a missing key is silently
					// skipped.
					if (m_dictRelayedObjects.TryGetValue(strKey, out Tuple<object, Timer> tplRelayObject))
					{
						m_dictRelayedObjects.Remove(strKey);

						// On expiry the relay still owns the object, so it disposes it if it is
						// IDisposable. Retrieve instead hands ownership to the caller.
						tplRelayObject.Item2.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
						tplRelayObject.Item2.Dispose();

						(tplRelayObject.Item1 as IDisposable)?.Dispose();
					}
				}

				DependencyResolver.Container.Resolve<ILogger>().TraceWarning(
					"ObjectRelay: time to live expiration on key ({0})", strKey);
			}
			catch (Exception ex)
			{
				// This runs on a thread-pool timer thread, where an unhandled exception would end
				// the process.
				Log.Error("Lantedor", ex.ToString());
			}
		}

		public void Register<T>(string key, T relayedObject, int timeToLiveSeconds) where T : class
		{
			bool bReplace = false;
			int iNumberOfRelayedObjects;

			lock (m_dictRelayedObjects)
			{
				// Registering after disposal throws. Retrieve has no such check, but after
				// Dispose(true) the dictionary is empty, so it returns null.
				if (m_disposed)
					throw new ObjectDisposedException("Instance disposed, now unusable");

				// The timer is created stopped and only started once the entry is stored, so
				// expiry can never target a key that is not yet present.
				var tmrTtlTimer = new Timer(OnTtlExpiration, key, Timeout.Infinite, Timeout.Infinite);

				var newTuple = Tuple.Create<object, Timer>(relayedObject, tmrTtlTimer);

				// Replacing a key ends the old entry: its timer is stopped and disposed, and its
				// object is disposed if it is IDisposable.
				if (m_dictRelayedObjects.ContainsKey(key))
				{
					bReplace = true;

					m_dictRelayedObjects[key].Item2.Change(Timeout.Infinite, Timeout.Infinite);
					m_dictRelayedObjects[key].Item2.Dispose();

					// account for the case where the relayed object implements IDisposable as well
					(m_dictRelayedObjects[key].Item1 as IDisposable)?.Dispose();

					m_dictRelayedObjects[key] = newTuple;
				}
				else
				{
					m_dictRelayedObjects.Add(key, newTuple);
				}

				iNumberOfRelayedObjects = m_dictRelayedObjects.Count;

				// The time to live counts from registration. Zero fires almost at once, and a
				// negative number of seconds makes Change throw.
				tmrTtlTimer.Change(TimeSpan.FromSeconds(timeToLiveSeconds), Timeout.InfiniteTimeSpan);
			}

			// Logging happens outside the lock and its failures are swallowed, so a logger problem
			// never undoes a registration.
			try
			{
				ILogger logger = DependencyResolver.Container.Resolve<ILogger>();

				if (bReplace)
				{
					logger.TraceWarning(
						"ObjectRelay: replacement of an already registered object on key {0}",
						key);
				}
				else
				{
					logger.TraceDebug(
						"ObjectRelay: new object registration on key {0}. New count of relayed objects = {1}",
						key, iNumberOfRelayedObjects);
				}
			}
			catch (Exception ex)
			{
				Log.Error("Lantedor", ex.ToString());
			}
		}

		/// <summary>
		/// Retrieval is one-shot: the entry is removed and its timer disposed, but the object is
		/// not, so the caller owns it. A second call returns null. A type mismatch returns null and
		/// leaves the entry until it expires.
		/// </summary>
		public T Retrieve<T>(string key) where T : class
		{
			// This stays -1 only when nothing is returned, and in that case nothing is logged.
			int iNumberOfRelayedObjects = -1;
			T objRelayedObject;

			objRelayedObject = default(T);

			lock (m_dictRelayedObjects)
			{
				if (m_dictRelayedObjects.TryGetValue(key, out Tuple<object, Timer> tplRelayObject))
				{
					objRelayedObject = tplRelayObject.Item1 as T;

					if (objRelayedObject != null)
					{
						m_dictRelayedObjects.Remove(key);

						tplRelayObject.Item2.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
						tplRelayObject.Item2.Dispose();

						iNumberOfRelayedObjects = m_dictRelayedObjects.Count;
					}
				}
			}

			if (objRelayedObject != null)
			{
				try
				{
					DependencyResolver.Container.Resolve<ILogger>().TraceDebug(
						"ObjectRelay: object retrieved for key {0}. New count of relayed objects = {1}",
						key, iNumberOfRelayedObjects);
				}
				catch (Exception ex)
				{
					Log.Error("Lantedor", ex.ToString());
				}
			}

			return objRelayedObject;
		}
	}
}
