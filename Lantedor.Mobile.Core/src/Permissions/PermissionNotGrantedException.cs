namespace Lantedor.Mobile.Core.Permissions;

/// <summary>
/// The exception that is thrown when the permissions granted by a user are not enough to execute an action
/// </summary>
public class PermissionNotGrantedException : Exception
{
    /// <summary>
    /// Only a message constructor exists, so no inner exception can be attached.
    /// </summary>
    public PermissionNotGrantedException(string message) : base(message)
    {

    }
}
