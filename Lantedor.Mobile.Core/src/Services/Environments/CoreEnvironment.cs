/*
 * Known build environments, each tagged with a text attribute equal to its member name.
 */
namespace Lantedor.Mobile.Core.Services.Environments
{
    public enum CoreEnvironment
    {
        [Attributes.Text("Production")]
        Production,

        [Attributes.Text("Development")]
        Development,

        [Attributes.Text("VoIPProduction")]
        VoIPProduction,
    }
}
