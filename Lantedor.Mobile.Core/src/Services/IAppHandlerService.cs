/*
 * Contract for launching an app from a URI string, returning a bool asynchronously.
 */
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Services;

public interface IAppHandlerService
{
    Task<bool> LaunchApp(string uri);
}
