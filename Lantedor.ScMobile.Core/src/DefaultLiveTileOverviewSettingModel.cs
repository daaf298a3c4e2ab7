/*
 * Model that both platforms' default-overview settings map to and from.
 */
namespace Lantedor.ScMobile.Core {
    public class DefaultLiveTileOverviewSettingModel {
        public bool IsDefaultOverviewEnabled { get; set; }
    }
}
