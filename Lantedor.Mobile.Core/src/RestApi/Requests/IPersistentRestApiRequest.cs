using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Http;

namespace Lantedor.Mobile.Core.RestApi.Requests
{
	/// <summary> Interface to the specific method that retrieves the raw request from a defined request. </summary>
	public interface IPersistentRestApiRequest : IDisposable
	{
		/// <summary>
		/// Retrieves the raw request. Works on the current request if one is defined.
		/// </summary>
		/// <param name="cancellationToken">Object used to register for cancellation notification.</param>
		/// <returns>The raw request that can be manipulated before sending it.</returns>
		Task<IHttpMultipartRequest> RetrieveRequestAsync(CancellationToken? cancellationToken = null);

		IDictionary<string, IEnumerable<string>> RequestHeaders { get; }
	}
}
