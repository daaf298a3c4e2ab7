using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Messages;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Lantedor.Mobile.Net.RestApi
{
	/// <summary>
	/// Exception thrown by the rest api command handlers.
	/// </summary>
	[Serializable]
    public class RestApiException : ExceptionWithLanguageResourceInfo
	{
		/// <summary>
		/// Holds the code behind Code; the serialization constructor writes it directly so the
		/// setter's ClientNoError check is skipped on deserialization.
		/// </summary>
		private RestApiCode m_code;

		/// <summary>
		/// Gets the error code of <see cref="RestApiException" />.
		/// </summary>
		public RestApiCode Code
		{
			get
			{
				return m_code;
			}
			private set
			{
				// ClientNoError is not a valid code for an exception, so setting it breaks into an
				// attached debugger; the value is still stored.
				if (value == RestApiCode.ClientNoError)
				{
					DebuggerHelper.Break();
				}
				m_code = value;
			}
		}

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="RestApiException" /> class.
		/// </summary>
		/// <param name="languageResourceInfo"> The resource info </param>
		public RestApiException(LanguageResourceInfo languageResourceInfo)
			: base(languageResourceInfo)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RestApiException" /> class.
		/// </summary>
		/// <param name="code"> The error code </param>
		/// <param name="languageResourceInfo"> The resource info </param>
		public RestApiException(RestApiCode code, LanguageResourceInfo languageResourceInfo)
			: base(languageResourceInfo)
		{
			// Only this constructor sets a code; the other public constructors leave it at the
			// enum's default value.
			Code = code;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RestApiException" /> class.
		/// </summary>
		/// <param name="languageResourceInfo"> The resource info </param>
		/// <param name="inner"> The inner exception </param>
		public RestApiException(LanguageResourceInfo languageResourceInfo, Exception inner)
			: base(languageResourceInfo, inner)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RestApiException" /> class.
		/// </summary>
		/// <param name="info"> The information. </param>
		/// <param name="context"> The context. </param>
		protected RestApiException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// The key must match the one written in GetObjectData, or deserialization fails to
			// find the value.
			m_code = (RestApiCode)info.GetValue("RestApiCode", typeof(RestApiCode));
		}

		/// <summary>
		/// Callers must hold serialization formatter permission before the exception state is
		/// written out.
		/// </summary>
		[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
	    {
            if (info == null) throw new System.ArgumentNullException("info");
	        // Written before the base data so the code travels with the exception across
	        // serialization boundaries.
	        info.AddValue("RestApiCode", Code);

	        base.GetObjectData(info, context);
	    }

		#endregion

		#region Statics

		/// <summary>
		/// Converts a <see cref="SecurityCenterException" /> to a <see cref="RestApiException" />.
		/// </summary>
		/// <param name="source"> The source </param>
		/// <returns> The converted exception. </returns>
		internal static RestApiException From(SecurityCenterException source)
		{
			RestApiCode code;
			// Certificate, protocol, invocation and communication failures all collapse into one
			// platform error; only failed authentication maps to an HTTP status.
			switch (source.Code)
			{
				case SecurityCenterExceptionCode.UnknownError:
				case SecurityCenterExceptionCode.AccessorInvocationFailed:
				case SecurityCenterExceptionCode.AccessorSignatureMissingOrInvalid:
				case SecurityCenterExceptionCode.ClientCertificateMissingOrInvalid:
				case SecurityCenterExceptionCode.ServerCertificateMissingOrInvalid:
				case SecurityCenterExceptionCode.ClientProtocolError:
				case SecurityCenterExceptionCode.ServerProtocolError:
				case SecurityCenterExceptionCode.CommunicationError:
					code = RestApiCode.SecurityCenterError;
					break;

				case SecurityCenterExceptionCode.AuthentificationFailed:
					code = RestApiCode.HttpUnauthorized;
					break;

				// Any code not listed, including ones added to the enum later, becomes Unknown
				// rather than failing.
				default:
					code = RestApiCode.Unknown;
					break;
			}

			return new RestApiException(code, source.LanguageResourceInfo);
		}

		/// <summary>
		/// Converts a <see cref="VideoException" /> to a <see cref="RestApiException" />.
		/// </summary>
		/// <param name="source"> The source </param>
		/// <returns> The converted exception. </returns>
		public static RestApiException From(VideoException source)
		{
		    if (source == null) throw new ArgumentNullException("source");
			// Every video failure maps to the same platform error regardless of its cause.
			return new RestApiException(RestApiCode.SecurityCenterError, source.LanguageResourceInfo);
		}

		/// <summary>
		/// Converts a <see cref="MobileStreamingException" /> to a <see cref="RestApiException" />.
		/// </summary>
		/// <param name="source"> The source </param>
		/// <returns> The converted exception. </returns>
		internal static RestApiException From(MobileStreamingException source)
		{
			return new RestApiException(RestApiCode.SecurityCenterError, source.LanguageResourceInfo);
		}

		/// <summary>
		/// Converts a <see cref="MobileStoreException" /> to a <see cref="RestApiException" />.
		/// </summary>
		/// <param name="source"> The source </param>
		/// <returns> The converted exception. </returns>
		internal static RestApiException From(MobileStoreException source)
		{
			return new RestApiException(RestApiCode.SecurityCenterError, source.LanguageResourceInfo);
		}

		#endregion
	}
}
