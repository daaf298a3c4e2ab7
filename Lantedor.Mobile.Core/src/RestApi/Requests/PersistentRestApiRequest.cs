using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.IoC;

namespace Lantedor.Mobile.Core.RestApi.Requests
{
	/// <summary>
	/// A request whose result is a multipart request kept open; it resolves an
	/// IHttpStreamingClientProxy set up with the headers and timeout.
	/// </summary>
	internal abstract class PersistentRestApiRequest : IPersistentRestApiRequest
	{
		protected IHttpStreamingClientProxy m_httpClientProxy;
		private bool m_disposed;

		public RestCommandMethodType MethodType { get; private set; }

		public IDictionary<string, IEnumerable<string>> RequestHeaders { get; private set; }

		public TimeSpan Timeout { get; private set; }

		public Uri Uri { get; private set; }

		protected PersistentRestApiRequest(Uri uri, RestCommandMethodType methodType, TimeSpan timeout, IDictionary<string, IEnumerable<string>> requestHeaders)
		{
			// The URI and the headers are required. The method type and the timeout are taken as
			// given.
			if (uri == null)
			{
				throw new ArgumentNullException(nameof(uri));
			}
			if (requestHeaders == null)
			{
				throw new ArgumentNullException(nameof(requestHeaders));
			}

			Uri = uri;
			MethodType = methodType;
			Timeout = timeout;
			RequestHeaders = requestHeaders;
		}

		public abstract Task<IHttpMultipartRequest> RetrieveRequestAsync(CancellationToken? cancellationToken = null);

		/// <summary>
		/// m_httpClientProxy stays null until a subclass calls this. Each call resolves the proxy
		/// again and replaces the previous one.
		/// </summary>
		protected void CreateRequest()
		{
			m_httpClientProxy = DependencyResolver.Container.Resolve<IHttpStreamingClientProxy>();
			m_httpClientProxy.RequestHeaders = RequestHeaders;
			m_httpClientProxy.Timeout = Timeout;
		}

		public void Dispose()
		{
			// Dispose only drops the reference to the proxy. A second call does nothing.
			if (!m_disposed)
			{
				m_httpClientProxy = null;
				m_disposed = true;
			}
		}
	}
}
