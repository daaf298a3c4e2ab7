using System;
using Lantedor.Mobile.Common.Ccr;
using System.Runtime.Serialization;
using Lantedor.Mobile.Common.Ccr;

namespace Lantedor.Mobile.Common.AspNetMonitor
{
    /// <summary>A session of the REST API as the admin pages show it.</summary>
    [Serializable]
    public class RestApiSession
    {
        public string UserName { get; set; }
        public string Id { get; set; }
        public DateTime ExpiresUtc { get; set; }
        public string RemoteIP { get; set; }
        public string DeviceType { get; set; }
        public string Model { get; set; }
        public string OSVersion { get; set; }
        public string Token { get; set; }
        public string SoftwareVersion { get; set; }
        public string DeviceName { get; set; }
    }

    [Serializable]
    public class RestApiSessions
    {
        public RestApiSessions(RestApiSession[] sessions)
        {
            // The array is kept as passed, not copied. Later changes the caller makes to it show
            // through Sessions, and null is stored as is.
            Sessions = sessions;
        }

        public RestApiSession[] Sessions { get; private set; }
    }

    /// <summary>A logged-on administrator of the admin pages.</summary>
    [Serializable]
    public class MonitorSession
    {
        public MonitorSession(string userName, string id)
        {
            UserName = userName;
            Id = id;
        }

        public string UserName { get; private set; }
        public string Id { get; private set; }
    }

    [Serializable]
    public class ServerState
    {
        public int CpuLevel { get; set; }
        public int ApiSessionsCount { get; set; }
    }

    [Serializable]
    public class MonitorLogonException : ExceptionWithLanguageResourceInfo
    {
        public MonitorLogonException(LanguageResourceInfo languageResourceInfo)
            : base(languageResourceInfo)
        {
        }

        /// <summary>
        /// This is the deserialization constructor that a [Serializable] exception needs to be
        /// rebuilt by a formatter.
        /// </summary>
        protected MonitorLogonException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}

namespace Lantedor.Mobile.Common.AspNetMonitor.CcrMessages
{
    /// <summary>An administrator logs on to the admin pages.</summary>
    [Serializable]
    public class MonitorLogonAction : ActionMessage<MonitorSession, MonitorLogonException>
    {
        public MonitorLogonAction(string userName, string password, string source)
        {
            UserName = userName;
            Password = password;
            Source = source;
        }

        public string UserName { get; private set; }
        public string Password { get; private set; }
        /// <summary>Where the logon came from (the browser's address).</summary>
        public string Source { get; private set; }

        /// <summary>
        /// Only the user name goes into the log. Password and Source stay out of it.
        /// </summary>
        protected override string ToLogString()
        {
            return "MonitorLogonAction UserName=" + UserName;
        }
    }

    [Serializable]
    public class GetServerStateAction : ActionMessage<ServerState, Exception>
    {
    }

    [Serializable]
    public class GetRestApiSessionsCommand : CommandMessage<RestApiSessions>
    {
    }

    /// <summary>The ports of the web server's requests from the admin pages.</summary>
    public class WebServerPortSet
    {
        public MessagePort<MonitorLogonAction> MonitorLogOn { get; } = new MessagePort<MonitorLogonAction>();
        public MessagePort<GetServerStateAction> GetServerState { get; } = new MessagePort<GetServerStateAction>();
        public MessagePort<GetRestApiSessionsCommand> GetRestApiSessions { get; } = new MessagePort<GetRestApiSessionsCommand>();

        /// <summary>
        /// Each port is created once per set, so calling Register twice passes the same three
        /// instances twice.
        /// </summary>
        public void Register(IPortManager ports)
        {
            ports.Add(MonitorLogOn);
            ports.Add(GetServerState);
            ports.Add(GetRestApiSessions);
        }
    }
}
