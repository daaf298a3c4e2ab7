/*
 * Declares one call that passes a host a new virtual folder configuration.
 */
using Lantedor.Mobile.Common.Configuration;

namespace Lantedor.Mobile.AspNetHost
{
    public interface IAspNetServerConfiguration
    {
        void ChangeUrl(VirtualFolderConfiguration newConfig);
    }
}
