/*
 * Carries one rejected login (the user name, the SdlTarget it was aimed at and an optional source)
 * to SdlWorkflow, which stores it in its invalid-credential history.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Lantedor.Mobile.Common;

namespace Lantedor.Mobile.Net.SDL
{
    /// <summary>
    /// Informs the sdl workflow of an invalid credential.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "The complexity of the class and its relation to other classes is bounded.")]
    public class InvalidCredentialNotification
    {
        public string User { get; private set; }
        public SdlTarget Target { get; private set; }
        public string Source { get; private set; }

        public InvalidCredentialNotification(string user, SdlTarget target, string source)
        {
            // User is required, while a null source is normalized to an empty string.
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }
            User = user;
            Target = target;
            Source = source ?? string.Empty;
        }
    }
}
