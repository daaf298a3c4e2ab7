using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Network;
using Lantedor.Mobile.Core.RestApi.Commands;

namespace Lantedor.Mobile.Core.RestApi
{
	/// <summary>
	/// Common part of the REST commands: the target (base URL + sub URL + query string parameters,
	/// in the order added), the timeout and the default headers handed to each request. ChannelId
	/// is the value of the Channel-Id header, if the caller sets one.
	/// </summary>
	public abstract class RestApiCommandBase<T> : IRestApiCommand<T> where T : class
	{
		private const string ChannelIdHeader = "Channel-Id";

		public Uri BaseUrl { get; private set; }

		public string SubUrl { get; private set; }

		public TimeSpan Timeout { get; private set; }

		public IDictionary<string, IEnumerable<string>> DefaultRequestHeaders { get; private set; }

		public IDictionary<string, string> QueryStringParameters { get; } = new Dictionary<string, string>();

		public string ChannelId
		{
			get
			{
				return DefaultRequestHeaders.TryGetValue(ChannelIdHeader, out var values) ? values?.FirstOrDefault() ?? string.Empty : string.Empty;
			}
		}

		protected static IRestApiRequestFactory RestApiRequestFactory
		{
			get { return DependencyResolver.Container.Resolve<IRestApiRequestFactory>(); }
		}

		protected RestApiCommandBase(TimeSpan timeout, Uri baseUrl, string subUrl, IDictionary<string, IEnumerable<string>> defaultRequestHeaders)
		{
			if (baseUrl == null)
			{
				throw new ArgumentNullException(nameof(baseUrl));
			}

			Timeout = timeout;
			BaseUrl = baseUrl;
			SubUrl = subUrl ?? string.Empty;
			DefaultRequestHeaders = defaultRequestHeaders ?? new Dictionary<string, IEnumerable<string>>();
		}

		public virtual Uri GetFullUri()
		{
			var uri = new Uri(BaseUrl, SubUrl);
			if (QueryStringParameters.Count == 0)
			{
				return uri;
			}

			var query = string.Join("&", QueryStringParameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)));
			var builder = new UriBuilder(uri);
			builder.Query = string.IsNullOrEmpty(builder.Query) ? query : builder.Query.TrimStart('?') + "&" + query;
			return builder.Uri;
		}

		/// <summary>
		/// The state given by the registered INetworkReachability; without one the network is taken
		/// as reachable and the request itself reports any failure.
		/// </summary>
		protected NetworkReachabilityState GetNetworkReachablabilityState()
		{
			var reachability = DependencyResolver.Container.Resolve<INetworkReachability>();
			return reachability?.GetState(NetworkTypes.All) ?? NetworkReachabilityState.Ok;
		}

		public abstract Task<RestApiCommandResult<T>> ExecuteAsync();

		public abstract Task<RestApiCommandResult<T>> ExecuteAsync(CancellationToken cancellationToken);
	}
}
