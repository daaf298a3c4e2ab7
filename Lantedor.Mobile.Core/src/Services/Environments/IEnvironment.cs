/*
 * An environment with a string Id that reports whether it is active.
 */
namespace Lantedor.Mobile.Core.Services.Environments
{
    public interface IEnvironment
    {
        string Id { get; }

        bool IsActive();
    }
}
