using System;
using System.Globalization;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Security;

namespace Lantedor.Mobile.Net.RestApi
{
    [Serializable]
    public class LogOnRestApiAction : ActionMessage<LogOnRestApiResponse, RestApiException>
    {
        /// <summary>
        /// The format has no password placeholder, so log lines show only the name and the caller.
        /// </summary>
        internal const string LogStringFormat = "LogOnRestApiAction Name={0} EndpointCallerId={1}";

        /// <summary>
        /// Are alarm notifications required ?
        /// </summary>
        public bool AlarmNotificationsRequired { get; internal set; }

        /// <summary>
        /// Gets the client device info. This could be <c>null</c> for a non mobile software like smartclient or admin page.
        /// </summary>
        /// <value>The device info.</value>
        public DeviceInfo DeviceInfo { get; set; }

        /// <summary>
        /// Gets the endpoint caller id.
        /// </summary>
        /// <value>The end point caller ID.</value>
        public string EndpointCallerId { get; private set; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the password.
        /// </summary>
        public PasswordString Password { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogOnRestApiAction"/> class.
        /// </summary>
        /// <param name="name">The name.</param> 
        /// <param name="password">The password.</param>
        /// <param name="endpointCallerId">The endpoint caller ID.</param>
        public LogOnRestApiAction(string name, PasswordString password, string endpointCallerId)
        {
            // Empty strings are rejected here as well as null, even though the exception type
            // names only null.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }
            if (password == null)
            {
                throw new ArgumentNullException("password");
            }
            if (string.IsNullOrEmpty(endpointCallerId))
            {
                throw new ArgumentNullException("endpointCallerId");
            }

            Name = name;
            Password = password;
            EndpointCallerId = endpointCallerId;
        }

        protected override string ToLogString()
        {
            return string.Format(CultureInfo.InvariantCulture, LogStringFormat, Name, EndpointCallerId);
        }
    }
}
