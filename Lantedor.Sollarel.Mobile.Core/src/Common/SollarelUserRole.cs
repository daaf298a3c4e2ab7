using System;
using Lantedor.Mobile.Core.Attributes;

namespace Lantedor.Sollarel.Mobile.Core.Common
{
    /// <summary>
    /// Enum of the possible user roles inside Sollarel
    /// </summary>
    public enum SollarelUserRole
    {
        /// <summary>
        /// Undefined is -1 and Ignored, and real roles start at 1, so the default value 0 is not a
        /// named role.
        /// </summary>
        [Ignore]
        Undefined = -1,

        /// <summary>
        /// End user is the standard user, this is the default value when a user is created.
        /// </summary>
        EndUser = 1,

        /// <summary>
        /// Integrator is the role of user that have access to user sites and client account.
        /// The integrator do not have live or playback access.
        /// </summary>
        Integrator = 2
    }
}
