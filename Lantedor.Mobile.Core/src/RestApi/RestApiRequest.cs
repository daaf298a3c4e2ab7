/*
 * Base of RestApiDeleteRequest, RestApiGetRequest, RestApiPostRequest and RestApiPutRequest: it
 * resolves an IHttpClientProxy, configures it, and disposes of it along with the request.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.RestApi.Requests;

namespace Lantedor.Mobile.Core.RestApi
{
	internal abstract class RestApiRequest : RestApiRequestBase
	{
		protected IHttpClientProxy m_httpClientProxy;

		protected RestApiRequest(Uri uri, RestCommandMethodType methodType, TimeSpan timeout, IDictionary<string, IEnumerable<string>> requestHeaders)
			: base(uri, methodType, timeout, requestHeaders)
		{
		}

		protected override void Dispose(bool disposing)
		{
			// m_disposed makes a second Dispose a no-op; the proxy itself is disposed only when
			// disposing is true.
			if (!m_disposed)
			{
				if (disposing)
				{
					m_httpClientProxy?.Dispose();
                }
				m_httpClientProxy = null;

				m_disposed = true;
			}
		}

		protected override void CreateRequest()
		{
			// Every call resolves the proxy again from the container and overwrites the field.
			m_httpClientProxy = DependencyResolver.Container.Resolve<IHttpClientProxy>();
			m_httpClientProxy.RequestHeaders = RequestHeaders;
			m_httpClientProxy.Timeout = Timeout;
		}
	}
}
