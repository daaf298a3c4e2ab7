using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Languages;

namespace Lantedor.Mobile.Net.SDL
{
    /// <summary>
    /// Defines which application a SDL notification applies to.
    /// </summary>
    public enum SdlTarget
    {
        /// <summary>
        /// Defines SDL for WebAdmin
        /// </summary>
        [Enumeration(ResourceId = LanguageResourceId.DSDL_WEB_ADMIN)]
        WebAdmin,

        /// <summary>
        /// Defines SDL for MobileAdmin
        /// </summary>
        [Enumeration(ResourceId = LanguageResourceId.DSDL_MOBILE_ADMIN)]
        Mobile,
        
        /// <summary>
        /// Defines SDL for WebClient
        /// </summary>
        [Enumeration(ResourceId = LanguageResourceId.DSDL_WEB_CLIENT)]
        WebClient,

    }
}
