using System;
using System.Runtime.Serialization;

namespace Lantedor.Mobile.Common.Messages
{
    public enum SecurityCenterExceptionCode
    {
        /// <summary>
        /// Members are numbered by position and serialized as an int. Add new codes at the end
        /// only, or stored numbers will map to other codes.
        /// </summary>
        UnknownError,
        AuthentificationFailed,
        TooManyAttempts,
        AccessorInvocationFailed,
        AccessorSignatureMissingOrInvalid,
        ClientCertificateMissingOrInvalid,
        ServerCertificateMissingOrInvalid,
        ClientProtocolError,
        ServerProtocolError,
        CommunicationError,
        EntityNotFound,
        InsufficientPrivilege
    }

    /// <summary>Security Center refused or failed a request.</summary>
    [Serializable]
    public class SecurityCenterException : ExceptionWithLanguageResourceInfo
    {
        public SecurityCenterException(SecurityCenterExceptionCode code, LanguageResourceInfo languageResourceInfo)
            : base(languageResourceInfo)
        {
            Code = code;
        }

        public SecurityCenterException(LanguageResourceInfo languageResourceInfo)
            : this(SecurityCenterExceptionCode.UnknownError, languageResourceInfo)
        {
        }

        public SecurityCenterException(LanguageResourceInfo languageResourceInfo, Exception innerException)
            : base(languageResourceInfo, innerException)
        {
            // Wrapping an inner exception always gives UnknownError.
            Code = SecurityCenterExceptionCode.UnknownError;
        }

        /// <summary>
        /// Deserialization constructor. The "Code" key and its int type must match GetObjectData.
        /// </summary>
        protected SecurityCenterException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            Code = (SecurityCenterExceptionCode)info.GetInt32("Code");
        }

        public SecurityCenterExceptionCode Code { get; private set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Code", (int)Code);
        }
    }

    /// <summary>
    /// Members are numbered by position and serialized as an int. Add new codes at the end only.
    /// </summary>
    public enum VideoExceptionCode
    {
        Unknown,
        CameraNotFound,
        CameraOffline,
        NotSupported,
        InsufficientPrivilege,
        StreamNotFound,
        TooManyStreams,
        CameraAccessDenied,
        ConnectionFailure,
        NoResourceFound,
        NotAuthorized,
        OperatinNotSupported,
        Other,
        TooBusy,
        Undefined
    }

    /// <summary>A video request (stream, PTZ, playback, export) failed.</summary>
    [Serializable]
    public class VideoException : ExceptionWithLanguageResourceInfo
    {
        public VideoException(VideoExceptionCode code, LanguageResourceInfo languageResourceInfo, Exception innerException)
            : base(languageResourceInfo, innerException)
        {
            Code = code;
        }

        public VideoException(VideoExceptionCode code, LanguageResourceInfo languageResourceInfo)
            : base(languageResourceInfo)
        {
            Code = code;
        }

        public VideoException(LanguageResourceInfo languageResourceInfo)
            : this(VideoExceptionCode.Unknown, languageResourceInfo)
        {
        }

        protected VideoException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads the same "Code" int that GetObjectData writes.
            Code = (VideoExceptionCode)info.GetInt32("Code");
        }

        public VideoExceptionCode Code { get; private set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Code", (int)Code);
        }
    }

    /// <summary>No streaming server could take a stream.</summary>
    [Serializable]
    public class MobileStreamingException : ExceptionWithLanguageResourceInfo
    {
        public MobileStreamingException(LanguageResourceInfo languageResourceInfo)
            : base(languageResourceInfo)
        {
        }

        /// <summary>
        /// Deserialization constructor, needed to rebuild the exception after serialization.
        /// </summary>
        protected MobileStreamingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
