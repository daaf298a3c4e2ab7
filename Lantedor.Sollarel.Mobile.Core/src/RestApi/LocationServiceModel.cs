/*
 * Holds one JSON entry returned by the locator service; the proxy reads ResourceName and Value.
 */
namespace Lantedor.Sollarel.Mobile.Core.RestApi
{
    internal class LocationServiceModel
    {
        public bool IsPublic { get; set; }
        public string Name { get; set; }
        public string ResourceName { get; set; }
        public string Value { get; set; }
    }
}
