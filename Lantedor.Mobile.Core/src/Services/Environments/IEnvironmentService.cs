/*
 * Answers whether an environment is active, by string id or CoreEnvironment.
 */
namespace Lantedor.Mobile.Core.Services.Environments
{
    public interface IEnvironmentService
    {
        bool IsActive(string environmentId);

        bool IsActive(CoreEnvironment environment);
    }
}
