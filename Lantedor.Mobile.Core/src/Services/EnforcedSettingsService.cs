/*
 * Pushes externally supplied setting values onto every aggregated IPersistentSettings object by
 * reflection. Incoming values are merged into a cache, and the whole cache is reapplied whenever
 * new values arrive or new settings objects register. For each public property marked with
 * EnforcedSettingAttribute, the value is looked up by property name or by the attribute's
 * EnforcedSetting name, parsed to the property's type and written. A companion bool property with
 * an Enforced suffix records whether that succeeded. Parse failures are logged and skip that
 * property.
 */
using System.Collections.Concurrent;
using System.Reflection;
using Lantedor.Mobile.Core.Attributes;
using Lantedor.Mobile.Core.Events;
using Lantedor.Resources;
using Microsoft.Extensions.Logging;

namespace Lantedor.Mobile.Core.Services
{
    internal sealed class EnforcedSettingsService : AggregatedService<IPersistentSettings>, IEnforcedSettingsService, IDisposable
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Keyed by setting name. A later value for the same key replaces the earlier one, and the
        /// cache is never cleared, so values persist for settings objects added later.
        /// </summary>
        private readonly ConcurrentDictionary<string, object> _cachedSettings = new();

        public EnforcedSettingsService(AggregatedServiceAddedEvent aggregatedServiceAddedEvent, IServiceLocator serviceLocator, ILogger<EnforcedSettingsService> logger)
            : base(aggregatedServiceAddedEvent, serviceLocator)
        {
            _logger = logger;
        }

        protected override void OnServicesAdded(IEnumerable<IPersistentSettings> services)
        {
            base.OnServicesAdded(services);
            // InternalEnforce walks all aggregated items, so registering one settings object
            // re-enforces every registered object from the cached values.
            InternalEnforce(_cachedSettings);
        }

        public void Enforce(IDictionary<string, object> settingsToApply)
        {
            const bool enforce = true;

            bool newSettingsReceived = false;
            foreach (KeyValuePair<string, object> setting in settingsToApply)
            {
                // The update delegate ignores the old value, so the incoming value always wins.
                _cachedSettings.AddOrUpdate(setting.Key, setting.Value, (key, oldValue) => setting.Value);
                // The flag turns true on the first entry, so an empty dictionary leaves both the
                // cache and the settings objects untouched.
                newSettingsReceived |= enforce;
            }

            // The whole cache is applied here, not only the incoming dictionary.
            if (newSettingsReceived)
                InternalEnforce(_cachedSettings);
        }

        private void InternalEnforce(IDictionary<string, object> settingsToApply, bool enforce = true)
        {
            _logger.LogDebug($"Enforcing persistent settings");
            IEnumerable<IPersistentSettings> persistentSettings = AggregatedServiceItems;

            foreach (IPersistentSettings settings in persistentSettings)
            {
                // need to find the property with an EnforcedSettings attribute.
                PropertyInfo[] properties = settings.GetType().GetProperties();

                foreach (PropertyInfo property in properties)
                {
                    // evaluate the type of the attribute directly associated with this property
                    // because we don't want to check inheriting attributes.
                    EnforcedSettingAttribute? enforcedSettingAttribute =
                        Attribute.GetCustomAttribute(property, typeof(EnforcedSettingAttribute))
                            as EnforcedSettingAttribute;

                    // Properties without the attribute are left alone, and so are their Enforced
                    // companions.
                    if (enforcedSettingAttribute is null)
                        continue;

                    // not enforced.
                    // then set the dependent property to false.
                    SetEnforcedProperty(property, settings, false);

                    // When called with enforce false, processing stops here, after the first
                    // attributed property's flag has been cleared.
                    if (!enforce)
                        break;

                    // is enforced.
                    // then looks in the setting provider to see if there is a setting for this one

                    // SettingName is the PropertyInfo property name.
                    string settingName = property.Name;

                    // AllowEmpty is consulted only for string properties below.
                    bool allowEmptyValue = enforcedSettingAttribute.AllowEmpty;

                    // For example, a property named Language whose attribute sets EnforcedSetting
                    // to UserLanguage is looked up under the key UserLanguage.
                    if (!string.IsNullOrEmpty(enforcedSettingAttribute.EnforcedSetting))
                    {
                        // EnforcedSetting is the setting part of the EnforcedSetting attribute
                        settingName = enforcedSettingAttribute.EnforcedSetting;
                    }

                    // SettingValue is either found or empty.
                    settingsToApply.TryGetValue(settingName, out object? settingValue);

                    // if there is a setting, apply the value to the CurrentValue property.
                    if (settingValue is not null)
                    {
                        // Every value goes through its string form and is parsed back, so a boxed
                        // int 30 becomes "30" and then 30, and bool true becomes "True", which
                        // bool.Parse accepts.
                        string stringSettingValue = settingValue.ToString()!;
                        try
                        {
                            // We take a few chances here. 
                            // We bet that we have already set an enforced property
                            // For a setting to override the default value, it needs to be of the right type. 
                            if (property.PropertyType == typeof(bool))
                            {
                                property.SetValue(settings, bool.Parse(stringSettingValue), null);
                            }
                            else if (property.PropertyType == typeof(int))
                            {
                                property.SetValue(settings, int.Parse(stringSettingValue), null);
                            }
                            else if (property.PropertyType == typeof(Language))
                            {
                                // Enum.Parse accepts a member name with matching case or a numeric
                                // string.
                                property.SetValue(settings, Enum.Parse<Language>(stringSettingValue), null);
                            }
                            else if (property.PropertyType == typeof(DistanceUnits))
                            {
                                property.SetValue(settings, Enum.Parse<DistanceUnits>(stringSettingValue), null);
                            }
                            else if (property.PropertyType == typeof(Guid))
                            {
                                property.SetValue(settings, Guid.Parse(stringSettingValue), null);
                            }
                            else if (property.PropertyType == typeof(TimeSpan))
                            {
                                property.SetValue(settings, TimeSpan.Parse(stringSettingValue), null);
                            }
                            else if (property.PropertyType == typeof(DateTime))
                            {
                                // DateTime.Parse reads the text using the current culture, so the
                                // same string can parse differently on devices with different
                                // culture settings.
                                property.SetValue(settings, DateTime.Parse(stringSettingValue), null);
                            }
                            else if (property.PropertyType == typeof(string))
                            {
                                property.SetValue(settings, stringSettingValue, null);

                                // The empty string has already been written at this point;
                                // skipping here only keeps the Enforced flag false.
                                if (!allowEmptyValue && string.IsNullOrEmpty(stringSettingValue))
                                {
                                    _logger.LogDebug("Found Setting : {EnforcedSettingName} but value was empty or null", settingName);
                                    continue;
                                }
                            }
                            else
                            {
                                // Any other property type throws, and the catch below turns that
                                // into a logged error.
                                throw new ArgumentException($"Property {property.Name} is of unsupported type {property.PropertyType}");
                            }
                        }
                        catch (Exception exception)
                        {
                            // The Enforced flag stays false from the reset above, and the property
                            // keeps whatever value it had.
                            _logger.LogError(exception, "Unable to set : {EnforcedSettingName} to {EnforcedSettingToSet}", settingName, settingValue);
                            continue;
                        }

                        _logger.LogDebug("Setting : {EnforcedSettingName} to {EnforcedSettingToSet}", settingName, settingValue);
                        // The flag is set to true only after a successful write.
                        SetEnforcedProperty(property, settings, true);
                    }
                    else
                    {
                        // A missing key leaves the property's value as it is and its Enforced flag
                        // false.
                        _logger.LogDebug("Can't find the enforced settings : {EnforcedSettingName}", settingName);
                    }
                }
            }
        }

        // change the EnforcedXxx property value to be true/false
        // based on whether we found a setting for this.
        private void SetEnforcedProperty(PropertyInfo property, IPersistentSettings persistentSetting, bool enforce)
        {
            // The companion is found by name, so a property Language pairs with LanguageEnforced.
            // It is assigned a bool, so it needs a bool type and a setter.
            PropertyInfo[] properties = persistentSetting.GetType().GetProperties();
            PropertyInfo? enforcedProperty = properties.ToList().Find(x => x.Name == property.Name + "Enforced");
            if (enforcedProperty != null && enforcedProperty.CanWrite)
            {
                _logger.LogDebug("Setting {EnforcedSettingName} to {EnforcedSettingValue}", enforcedProperty.Name, enforce);
                enforcedProperty.SetValue(persistentSetting, enforce, null);
            }
            else
            {
                // A missing or read-only companion is only logged; the setting value itself is
                // still applied by the caller.
                _logger.LogDebug("Unable to set {EnforcedSettingName} Enforced to {EnforcedSettingValue}", property.Name, enforce);
            }
        }
    }
}
