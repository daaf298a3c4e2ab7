using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.Network;
using Lantedor.Mobile.Core.RestApi.Commands;
using Lantedor.Mobile.Core.RestApi.Requests;

namespace Lantedor.Mobile.Core.RestApi
{
	/// <summary>
	/// Result of a command.
	/// </summary>
	public class RestApiCommandResult<T>
	{
		/// <summary>Gets the channel id that sent the command.</summary>
		public string ChannelId { get; private set; }

		/// <summary>Gets the exception that occured while executing the command.</summary>
		public Exception Error { get; private set; }

		/// <summary>Gets the result of the command, null if it went badly.</summary>
		public T Result { get; private set; }

		/// <summary>Gets a value indicating if the command was executed successfuly or not.</summary>
		public bool Succeeded
		{
			get
			{
				// Success is defined only by the lack of an error, so a success result may still
				// hold a null Result.
				return Error == null;
			}
		}

		/// <summary>
		/// Initialize a new command result with an exception.
		/// </summary>
		/// <param name="exception">The exception.</param>
		/// <param name="channelId">The command channel id.</param>
		public RestApiCommandResult(Exception exception, string channelId = "")
		{
			Error = exception;
			ChannelId = channelId;
		}

		/// <summary>
		/// Initialize a new command result with a success result.
		/// </summary>
		/// <param name="result">The result of the command.</param>
		/// <param name="channelId">The command channel id.</param>
		public RestApiCommandResult(T result, string channelId = "")
		{
			Result = result;
			ChannelId = channelId;
		}
	}

	/// <summary>Represent a parameterized REST API command to retrieve a <see cref="Result"/>.</summary>
	public abstract class RestApiCommand<T> : RestApiCommandBase<T> where T : class
	{
		/// <summary>
		/// Initialize a REST API command.
		/// </summary>
		/// <param name="timeout">The timeout for executing the command.</param>
		/// <param name="baseUrl">The base url.</param>
		/// <param name="subUrl">The sub url.</param>
		/// <param name="defaultRequestHeaders">The default request headers.</param>
		protected RestApiCommand(TimeSpan timeout, Uri baseUrl, string subUrl, IDictionary<string, IEnumerable<string>> defaultRequestHeaders)
			: base(timeout, baseUrl, subUrl, defaultRequestHeaders)
		{
		}

		/// <summary>
		/// Executes a RestApi request asynchronously and returns the response.
		/// </summary>
		public override async Task<RestApiCommandResult<T>> ExecuteAsync()
		{
			return await InternalExecuteAsync(null).ConfigureAwait(false);
		}

		public override async Task<RestApiCommandResult<T>> ExecuteAsync(CancellationToken cancellationToken)
		{
			return await InternalExecuteAsync(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Creates an instance of an <see cref="IRestApiRequest"/> that must be used by <see cref="OnExecuteAsync"/> to build the request. 
		/// </summary>
		protected abstract IRestApiRequest CreateRequest(IDictionary<string, IEnumerable<string>> defaultHeaders);

		/// <summary>
		/// Creates an XML or Json result according to the response
		/// </summary>
		/// <param name="response">Response from the network call</param>
		/// <exception cref="ArgumentException">Thrown if the response's content type is not set</exception>
		/// <returns>A deserialized version of the content of the response</returns>
		protected virtual T GetResultFromResponse(HttpResponseInformation response)
		{
			if (string.IsNullOrEmpty(response.ContentType))
			{
				throw new ArgumentException("Content type not set in response.");
			}

			// Whitespace is stripped and parameters dropped, so "application/json; charset=utf-8"
			// becomes "application/json".
			string mediaType = Regex.Replace(response.ContentType, @"\s+", "")
				.Split( ';' )[ 0 ];

			// The match is case-sensitive; "Application/JSON" falls to the unsupported branch.
			switch (mediaType)
			{
				case @"application/xml":
					return XElement.Parse(response.Content).ConvertToXmlObject<T>();

				case @"application/json":
					return SerializationHelper.ParseJson<T>(response.Content);

				default:
					throw new NotSupportedException("Content type not currently supported.");
			}
		}

		/// <summary>
		/// On execute.
		/// </summary>
		/// <param name="restApiRequest">Request to create (non-null).</param>
		/// <param name="cancellationToken">Cancellation token (optionnal).</param>
		protected virtual async Task<RestApiCommandResult<T>> OnExecuteAsync(IRestApiRequest restApiRequest, CancellationToken? cancellationToken)
		{
			HttpResponseInformation response = null;
			Exception lastError = null;

			// Uses the local wall clock, so a clock change during the loop can shorten or stretch
			// the retry window.
			var endTime = DateTime.Now.AddSeconds(2);
			bool canRetry = false;

			// Retry only if the request failed due to an internal error.
			// We don't want to retry a command that can fail for a legit reason
			do
			{
				// Only exceptions are retried; an HTTP error status returns at once and is never
				// retried.
				try
				{
					// Reset retry flag
					canRetry = false;

					// Try to execute the request.
					response = await restApiRequest.RetrieveResponseAsync( cancellationToken )
						.ConfigureAwait(false);
				}
				catch( Exception ex )
				{
					lastError = ex;

					// Log exception
					Logger.TraceWarning("channelId: {0} - RestApiCommand.OnExecuteAsync exception {1}", ChannelId, ex);

					// If we can retry
					if (endTime.CompareTo(DateTime.Now) > 0)
					{
						Logger.TraceWarning("channelId: {0} - Retrying RestApiCommand.OnExecuteAsync", ChannelId);

						// retry
						canRetry = true;

						// This delay ignores the cancellation token, though the next attempt
						// checks it before sending.
						await Task.Delay( 500 ).ConfigureAwait(false);
					}
					else
					{
						// give up
						canRetry = false;
					}
				}
			} while( canRetry );
			
			// Every attempt threw: the result carries the last attempt's error.
			if( response == null )
			{
				return new RestApiCommandResult<T>( lastError, ChannelId );
			}

			// Only 200 and 201 are parsed; any other status, 204 included, becomes a
			// RestApiResponseException holding the body.
			if( response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Created )
			{
				// Try to parse result
				return new RestApiCommandResult<T>( GetResultFromResponse( response ), ChannelId );
			}

			// Error returned, send error telling that it's a isHttpError
			return new RestApiCommandResult<T>( new RestApiResponseException( (int)response.StatusCode, response.Content, true ), ChannelId );
		}

		async Task<RestApiCommandResult<T>> InternalExecuteAsync(CancellationToken? cancellationToken)
		{
			try
			{
				var networkState = GetNetworkReachablabilityState();
				if (networkState != NetworkReachabilityState.Ok)
				{
					return new RestApiCommandResult<T>(new NetworkReachabilityException(networkState, "Network not reachable"));
				}

				// The request is disposed after the response is read, which also disposes its
				// client proxy.
				using (var request = CreateRequest(DefaultRequestHeaders))
				{
					return await OnExecuteAsync(request, cancellationToken).ConfigureAwait(false);
				}
			}
			catch( Exception ex )
			{
				// Parse failures from GetResultFromResponse land here too, with an empty channel
				// ID.
				return new RestApiCommandResult<T>( ex );
			}
		}
	}

	/// <summary>
	/// Rest api delete command
	/// </summary>
	/// <typeparam name="T">type overriding RestApiCommand class</typeparam>
	public class RestApiDeleteCommand<T> : RestApiCommand<T> where T : class
	{
		/// <summary>
		/// Rest Api delete command constructor
		/// </summary>
		/// <param name="timeout">timeout</param>
		/// <param name="baseUrl">base url</param>
		/// <param name="subUrl">sub url</param>
		/// <param name="defaultRequestHeaders">default request headers</param>
		public RestApiDeleteCommand( TimeSpan timeout, Uri baseUrl, string subUrl, IDictionary<string, IEnumerable<string>> defaultRequestHeaders )
			: base( timeout, baseUrl, subUrl, defaultRequestHeaders )
		{
		}

		/// <summary>
		/// Create a factory for the Rest api delete request
		/// </summary>
		/// <returns>created factory</returns>
		protected override IRestApiRequest CreateRequest(IDictionary<string, IEnumerable<string>> defaultHeaders)
		{
			return RestApiRequestFactory.CreateRestApiDeleteRequest( GetFullUri(), this.Timeout, defaultHeaders );
		}
	}

	/// <summary>
	/// Rest api get command
	/// </summary>
	/// <typeparam name="T">type overriding RestApiCommand class</typeparam>
	public class RestApiGetCommand<T> : RestApiCommand<T> where T : class
	{
		/// <summary>
		/// Rest Api get command constructor
		/// </summary>
		/// <param name="timeout">timeout</param>
		/// <param name="baseUrl">base url</param>
		/// <param name="subUrl">sub url</param>
		/// <param name="defaultRequestHeaders">default request headers</param>
		public RestApiGetCommand( TimeSpan timeout, Uri baseUrl, string subUrl, IDictionary<string, IEnumerable<string>> defaultRequestHeaders )
			: base( timeout, baseUrl, subUrl, defaultRequestHeaders )
		{
		}

		/// <summary>
		/// Create a factory for the Rest api get request
		/// </summary>
		/// <returns>created factory</returns>
		protected override IRestApiRequest CreateRequest(IDictionary<string, IEnumerable<string>> defaultHeaders)
		{
			return RestApiRequestFactory.CreateRestApiGetRequest( GetFullUri(), this.Timeout, defaultHeaders );
		}
	}

	/// <summary>
	/// Rest api get stream command
	/// </summary>
	/// <typeparam name="T">type overriding RestApiCommand class</typeparam>
	public class RestApiGetStreamCommand<T> : RestApiCommand<T> where T : GetStreamResult
	{
		/// <summary>
		/// Read/write timeout
		/// </summary>
		readonly TimeSpan m_readWriteTimeout;

		/// <summary>
		/// Rest Api get stream command constructor
		/// </summary>
		/// <param name="timeout">timeout</param>
		/// <param name="readWriteTimeout">read/write timeout</param>
		/// <param name="baseUrl">base url</param>
		/// <param name="subUrl">sub url</param>
		/// <param name="defaultRequestHeaders">default request headers</param>
		public RestApiGetStreamCommand(TimeSpan timeout, TimeSpan readWriteTimeout, Uri baseUrl, string subUrl, IDictionary<string, IEnumerable<string>> defaultRequestHeaders)
			: base(timeout, baseUrl, subUrl, defaultRequestHeaders)
		{
			m_readWriteTimeout = readWriteTimeout;
		}

		/// <summary>
		/// Rest Api get stream command constructor
		/// </summary>
		/// <param name="timeout">timeout</param>
		/// <param name="baseUrl">base url</param>
		/// <param name="subUrl">sub url</param>
		/// <param name="defaultRequestHeaders">default request headers</param>
		public RestApiGetStreamCommand(TimeSpan timeout, Uri baseUrl, string subUrl, IDictionary<string, IEnumerable<string>> defaultRequestHeaders)
			: this(timeout, TimeSpan.MinValue, baseUrl, subUrl, defaultRequestHeaders)
		{
		}

		/// <summary>
		/// Create a factory for the Rest api get stream request
		/// </summary>
		/// <returns>created factory</returns>
		protected override IRestApiRequest CreateRequest(IDictionary<string, IEnumerable<string>> defaultHeaders)
		{
			return RestApiRequestFactory.CreateRestApiStreamGetRequest(GetFullUri(), this.Timeout, m_readWriteTimeout, defaultHeaders);
		}

		/// <summary>
		/// Creates the Json result according to the response
		/// </summary>
		/// <param name="response">Response from the network call</param>
		/// <returns>An instance of GetStreamResult deserialized from the response</returns>
		protected override T GetResultFromResponse(HttpResponseInformation response)
		{
			// T must have a public parameterless constructor, or this throws and the command
			// fails.
			var getStreamResult = (T) Activator.CreateInstance(typeof(T));
			getStreamResult.Initialize(response);
			return getStreamResult;
		}
	}

	/// <summary>
	/// Rest post command
	/// </summary>
	/// <typeparam name="T">type derived from RESTApiCommand</typeparam>
	public class RestApiPostCommand<T> : RestApiCommand<T> where T : class
	{
		/// <summary>
		/// Request payload
		/// </summary>
		public byte[] RequestPayload { get; private set; }

		/// <summary>
		/// Rest api post command constructor
		/// </summary>
		/// <param name="timeout">timeout</param>
		/// <param name="baseUrl">base url</param>
		/// <param name="subUrl">sub url</param>
		/// <param name="defaultRequestHeaders">default request headers</param>
		/// <param name="payload">payload of the request</param>
		public RestApiPostCommand( TimeSpan timeout, Uri baseUrl, string subUrl, byte[] payload, IDictionary<string, IEnumerable<string>> defaultRequestHeaders )
			: base( timeout, baseUrl, subUrl, defaultRequestHeaders )
		{
			// A null payload becomes empty, so the request constructor's null check never fires
			// from here.
			RequestPayload = payload ?? new byte[] { };
		}

		/// <summary>
		/// Create a factory for the Rest api post request
		/// </summary>
		/// <returns>created factory</returns>
		protected override IRestApiRequest CreateRequest(IDictionary<string, IEnumerable<string>> defaultHeaders)
		{
			return RestApiRequestFactory.CreateRestApiPostRequest(GetFullUri(), RequestPayload, Timeout, defaultHeaders);
		}
	} 

	/// <summary>
	/// Rest Api put command
	/// </summary>
	/// <typeparam name="T">type overriding RestApiCommand class</typeparam>
	public class RestApiPutCommand<T> : RestApiCommand<T> where T : class
	{
		/// <summary>
		/// Request Payload
		/// </summary>
		public byte[] RequestPayload { get; private set; }

		/// <summary>
		/// Rest api put command constructor
		/// </summary>
		/// <param name="timeout">timeout</param>
		/// <param name="baseUrl">base url</param>
		/// <param name="subUrl">sub url</param>
		/// <param name="defaultRequestHeaders">default request headers</param>
		/// <param name="payload">payload of the request</param>
		public RestApiPutCommand( TimeSpan timeout, Uri baseUrl, string subUrl, byte[] payload, IDictionary<string, IEnumerable<string>> defaultRequestHeaders )
			: base( timeout, baseUrl, subUrl, defaultRequestHeaders )
		{
			// A null payload becomes empty, so the request constructor's null check never fires
			// from here.
			RequestPayload = payload ?? new byte[] { };
		}

		/// <summary>
		/// Create a factory for the Rest api put request
		/// </summary>
		/// <returns>created factory</returns>
		protected override IRestApiRequest CreateRequest(IDictionary<string, IEnumerable<string>> defaultHeaders)
		{
			return RestApiRequestFactory.CreateRestApiPutRequest(GetFullUri(), RequestPayload, Timeout, defaultHeaders);
		}
	}

	/// <summary>
	/// Exception relative to errors coming from the REST API response content.
	/// </summary>
	public class RestApiResponseException : Exception
	{
		/// <summary>
		/// Error code created by the server.
		/// </summary>
		public int ErrorCode { get; private set; }

		/// <summary>
		/// Is caused by an Http error.
		/// </summary>
		public bool IsHttpError { get; private set; }

		/// <summary>
		/// Initialize the <see cref="RestApiResponseException"/>.
		/// </summary>
		/// <param name="errorCode">The server error code.</param>
		/// <param name="message">The error message.</param>
		/// <param name="isHttpError">Is caused by a http error.</param>
		public RestApiResponseException( int errorCode, string message, bool isHttpError )
			: base( message )
		{
			ErrorCode = errorCode;
			IsHttpError = isHttpError;
		}

		public override string ToString()
		{
			// The status code and response body show up here when the exception is logged.
			return string.Format( "RestApiResonseException[IsHttpError: {0}, ErrorCode: {1}, Message:{2}]", IsHttpError, ErrorCode, Message );
		}
	}
}
