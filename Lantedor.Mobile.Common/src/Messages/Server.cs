using System;
using System.Runtime.Serialization;

namespace Lantedor.Mobile.Database.Common
{
    /// <summary>A server of the farm and the address it is reached at.</summary>
    [Serializable]
    public class MobileServerInstance
    {
        public MobileServerInstance(string serverId, string ipAddress)
        {
            ServerId = serverId;
            IPAddress = ipAddress;
        }

        public string ServerId { get; private set; }
        public string IPAddress { get; private set; }
    }
}

namespace Lantedor.Mobile.Common.Messages.Web
{
    using Lantedor.Mobile.Common;
    using Lantedor.Mobile.Database.Common;

    /// <summary>Finds the server of the farm with an id.</summary>
    [Serializable]
    public class GetServerInstanceAction : ActionMessage<MobileServerInstance, Exception>
    {
        public GetServerInstanceAction(string serverId)
        {
            ServerId = serverId;
        }

        public string ServerId { get; private set; }
    }
}

namespace Lantedor.Mobile.Diagnostics
{
    using Lantedor.Mobile.Common;

    /// <summary>What the licence of the server allows.</summary>
    [Serializable]
    public class LicenseInformation
    {
        public string SystemId { get; private set; }
    }

    /// <summary>No valid licence.</summary>
    [Serializable]
    public class LicenseException : ExceptionWithLanguageResourceInfo
    {
        public LicenseException(LanguageResourceInfo languageResourceInfo)
            : base(languageResourceInfo)
        {
        }

        protected LicenseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class GetLicenseInformationAction : ActionMessage<LicenseInformation, LicenseException>
    {
    }
}

namespace Lantedor.Mobile.Common
{
    /// <summary>Sizes given to the reply serializer.</summary>
    public static class SerializableCommandResults
    {
        /// <summary>For replies that carry no data.</summary>
        public const int Unused = 64;
    }
}
