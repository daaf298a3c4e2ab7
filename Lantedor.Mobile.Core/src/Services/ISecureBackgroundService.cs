/*
 * Contract with a single boolean switch that turns the secure background on or off.
 */
namespace Lantedor.Mobile.Core.Services;

public interface ISecureBackgroundService
{
    void SetEnabled(bool enabled);
}
