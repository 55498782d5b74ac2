/*
 * Contract for loading one nullable struct setting and for storing one comparable value while
 * reporting whether anything was written.
 */
namespace DentalConfigControl.Services;
using System;

public interface IApplicationSettingsIOService
{
    T? LoadSingleSettingValueFromSettingFile<T>(string settingPath, string settingName) where T : struct;

    bool StoreSettingToSettingFile<T>(string settingPath, string settingName, T newValue) where T : IEquatable<T>;
}
