using System;
using System.Collections.Generic;
using Lantedor.Mobile.Core.RestApi.Requests;

namespace Lantedor.Mobile.Core.RestApi.Commands
{
	/// <summary>
	/// A POST whose result is the multipart request left open for the caller to write to.
	/// </summary>
	public class PersistentRestApiPostCommand : PersistentRestApiCommand
	{
		public PersistentRestApiPostCommand(TimeSpan timeout, Uri baseUrl, string subUrl, IDictionary<string, IEnumerable<string>> defaultRequestHeaders)
			: base(timeout, baseUrl, subUrl, defaultRequestHeaders)
		{
		}

		protected override IPersistentRestApiRequest CreateRequest(IDictionary<string, IEnumerable<string>> defaultHeaders)
		{
			return RestApiRequestFactory.CreatePersistentRestApiPostRequest(GetFullUri(), Timeout, defaultHeaders);
		}
	}
}
