// Stands in for Xam.Plugins.Settings' ISettings (Plugin.Settings.Abstractions): the typed key-value
// calls that the apps' Settings helpers make.
using System;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// The library's methods also take an optional fileName that picks a separate store; here there
    /// is none, so all keys share one file.
    /// </summary>
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        bool GetValueOrDefault(string key, bool defaultValue);
        int GetValueOrDefault(string key, int defaultValue);
        long GetValueOrDefault(string key, long defaultValue);
        float GetValueOrDefault(string key, float defaultValue);
        double GetValueOrDefault(string key, double defaultValue);
        decimal GetValueOrDefault(string key, decimal defaultValue);
        DateTime GetValueOrDefault(string key, DateTime defaultValue);
        Guid GetValueOrDefault(string key, Guid defaultValue);

        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, bool value);
        bool AddOrUpdateValue(string key, int value);
        bool AddOrUpdateValue(string key, long value);
        bool AddOrUpdateValue(string key, float value);
        bool AddOrUpdateValue(string key, double value);
        bool AddOrUpdateValue(string key, decimal value);
        bool AddOrUpdateValue(string key, DateTime value);
        bool AddOrUpdateValue(string key, Guid value);

        void Remove(string key);
        void Clear();
        bool Contains(string key);
    }
}
