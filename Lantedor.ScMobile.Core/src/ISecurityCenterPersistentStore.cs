/*
 * Declares the app's persisted state: tracking, live tile overview, debug, SSL and entity-name
 * settings, server configurations, saved layouts, a device id and time zone adjustment rules, plus
 * a message bus. Every property except the bus is settable.
 */
using Lantedor.Mobile.Core.Messaging;
using System.Collections.Generic;

namespace Lantedor.ScMobile.Core
{
    public interface ISecurityCenterPersistentStore
    {
        IMessageBus MessageBus { get; }
        TrackingSettingModel TrackingSetting { get; set; }
        DefaultLiveTileOverviewSettingModel DefaultLiveTileOverview { get; set; }
        DebugSettingsModel DebugModeSettings { get; set; }
        string DeviceUniqueId { get; set; }
        ServerConfigurationsModel ServerConfigurations { get; set; }
        SavedTileLayoutsModel SavedLayouts { get; set; }
        IDictionary<string, IDictionary<int, AdjustmentRuleModel>> TimezoneAdjustementRules { get; set; }
        SslSettingModel SslSetting { get; set; }
        ShowEntityNamesSettingModel ShowEntityNamesSetting { get; set; }
    }
}
