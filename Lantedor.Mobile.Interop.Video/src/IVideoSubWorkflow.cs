using System;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Sdk;

namespace Lantedor.Mobile.Interop.Video
{
    /// <summary>
    /// Video pipeline entry point; Initialize must run before Activate.
    /// </summary>
    public interface IVideoSubWorkflow
    {
        // Called at the application startup
        void Initialize( IEngine sdkMaster, IPortManager ports, String installationDirectory, ServerFarmConfiguration serverConfig );

        // Called when the application is ready to serve requests
        void Activate( IPortManager ports );
    }
}
