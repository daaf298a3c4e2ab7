/*
 * Base for requests read through an IHttpStreamingClientProxy; it adds a read/write timeout to the
 * URI, method, timeout and headers kept by RestApiRequestBase.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.RestApi.Requests;

namespace Lantedor.Mobile.Core.RestApi
{
	internal abstract class RestApiStreamRequest : RestApiRequestBase
	{
		/// <summary>
		/// Gets the read/write timeout.
		/// </summary>
		public TimeSpan ReadWriteTimeout { get; private set; }

		protected IHttpStreamingClientProxy m_httpClientProxy;

		protected RestApiStreamRequest(Uri uri, RestCommandMethodType methodType, TimeSpan timeout, TimeSpan readWriteTimeout, IDictionary<string, IEnumerable<string>> requestHeaders)
			: base(uri, methodType, timeout, requestHeaders)
		{
			ReadWriteTimeout = readWriteTimeout;
		}

		protected override void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				m_httpClientProxy = null;

				m_disposed = true;
			}
		}

		protected override void CreateRequest()
		{
			// Resolved again on every RetrieveResponseAsync call.
			m_httpClientProxy = DependencyResolver.Container.Resolve<IHttpStreamingClientProxy>();
			m_httpClientProxy.RequestHeaders = RequestHeaders;
			m_httpClientProxy.Timeout = Timeout;
			// TimeSpan.MinValue means not set: RestApiGetStreamCommand's constructor without
			// readWriteTimeout passes it, and the proxy's ReadWriteTimeout is then left as
			// resolved. Passing 30 seconds would set it to 30 seconds.
			if (ReadWriteTimeout != TimeSpan.MinValue)
			{
				m_httpClientProxy.ReadWriteTimeout = ReadWriteTimeout;
			}
		}
	}
}
