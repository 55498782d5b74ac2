/*
 * Reads or writes one named setting by building a Setting keyed by the factory's setting class
 * name and the given path, then working with its value from the user settings file.
 */
namespace DentalConfigControl.Services;
using System;
using System.Collections.Generic;
using DentalConfig.Services;

public class ApplicationSettingsIOService : IApplicationSettingsIOService
{
    internal IApplicationSettingsFactoryService ApplicationSettingsFactory
    {
        get;
    }

    public ApplicationSettingsIOService(IApplicationSettingsFactoryService applicationSettingsFactory)
    {
        this.ApplicationSettingsFactory = applicationSettingsFactory;
    }

    public T? LoadSingleSettingValueFromSettingFile<T>(string settingPath, string settingName) where T:struct
    {
        string SettingClassName = this.ApplicationSettingsFactory.SettingClassName;
        Setting setting = new Setting(settingName, new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>(SettingClassName, settingPath) });
        // A null file value gives null; a boxed value of another type makes this unboxing throw
        // InvalidCastException.
        return (T?)setting.CurrentValueFromUserSettingsFile;
    }

    public bool StoreSettingToSettingFile<T>(string settingPath, string settingName, T newValue) where T:IEquatable<T>
    {
        string SettingClassName = this.ApplicationSettingsFactory.SettingClassName;
        Setting setting = new Setting(settingName, new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>(SettingClassName, settingPath) });

        // Returns false without writing only when the file already holds an equal T; a missing or
        // differently typed value is overwritten.
        if (setting.CurrentValueFromUserSettingsFile is T currentSettingValue && currentSettingValue.Equals(newValue))
        {
            return false;
        }

        setting.CurrentValue = newValue;
        setting.WasModifiedByUser = true;
        // The restart flag is discarded, so callers cannot learn whether a restart is needed.
        setting.ApplySetting(out _);

        return true;
    }
}
