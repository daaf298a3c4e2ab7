using System;

namespace Lantedor.Mobile.Core.Permissions;

/// <summary>
/// Enum that defines the different timings to show a rationale to the user.
/// </summary>
[Flags]
public enum RationaleTiming
{
    /// <summary>
    /// The permission request does not need a rationale.
    /// </summary>
    Never = 0x00,

    /// <summary>
    /// A rationale should be shown before the OS permission prompt.
    /// </summary>
    BeforeOSPrompt = 0x01,

    /// <summary>
    /// A rationale should be shown after the OS prompt if the permission is denied.
    /// </summary>
    AfterOSPromptIfPermissionDenied = 0x02
}
