/*
 * Pairs a session with information about the server it is connected to. Both are required at
 * construction, and only the server information can be replaced afterwards.
 */
using System;

namespace Lantedor.ScMobile.Core.Authentication
{
    public class ConnectionInfo
    {
        public MobileSession MobileSession { get; private set; }
        public ScMobileServerInformation ServerInformation { get; private set; }

        public ConnectionInfo(MobileSession mobileSession, ScMobileServerInformation serverInformation)
        {
            if (mobileSession == null)
            {
                throw new ArgumentNullException("mobileSession");
            }

            if (serverInformation == null)
            {
                throw new ArgumentNullException("serverInformation");
            }

            MobileSession = mobileSession;
            ServerInformation = serverInformation;
        }

        public void UpdateServerUrl(Uri url, string apiVersion, int apiLevel, string fullServerVersion)
        {
            // Builds a new ScMobileServerInformation, so the new URL is cut down to scheme, host
            // and port, and the argument checks there apply here too.
            this.ServerInformation = new ScMobileServerInformation(url, apiVersion, apiLevel, fullServerVersion);
        }
    }
}
