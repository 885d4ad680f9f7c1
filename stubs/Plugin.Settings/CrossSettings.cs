// Stands in for Xam.Plugins.Settings' CrossSettings: a real key-value store kept in the JSON file
// plugin-settings.json under APPCLIENT_HOME (default ~/.appclient), written on every change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        /// <summary>
        /// Made at class load and works on any runtime; the library's Current throws where no
        /// platform implementation is present.
        /// </summary>
        static readonly ISettings current = new FileSettings();

        public static ISettings Current => current;
    }

    class FileSettings : ISettings
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        readonly object gate = new object();
        Dictionary<string, string> values;
        string loadedPath;

        // The folder is read on each call, so a test or host that points APPCLIENT_HOME elsewhere
        // gets that folder's file.
        static string FilePath()
        {
            var home = Environment.GetEnvironmentVariable("APPCLIENT_HOME");
            if (string.IsNullOrEmpty(home))
                home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".appclient");
            return Path.Combine(home, "plugin-settings.json");
        }

        Dictionary<string, string> Values()
        {
            var path = FilePath();
            if (values == null || path != loadedPath)
            {
                values = File.Exists(path)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                    : new Dictionary<string, string>();
                loadedPath = path;
            }
            return values;
        }

        void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(loadedPath));
            var tmp = loadedPath + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
            File.Move(tmp, loadedPath, true);
        }

        T Get<T>(string key, T defaultValue, Func<string, T> parse)
        {
            lock (gate)
            {
                if (!Values().TryGetValue(key, out var text) || text == null)
                    return defaultValue;
                try { return parse(text); }
                catch (FormatException) { return defaultValue; }
                catch (OverflowException) { return defaultValue; }
            }
        }

        bool Set(string key, string text)
        {
            lock (gate)
            {
                var all = Values();
                if (!all.TryGetValue(key, out var old) || old != text)
                {
                    all[key] = text;
                    Save();
                }
                return true;
            }
        }

        public string GetValueOrDefault(string key, string defaultValue) => Get(key, defaultValue, s => s);
        public bool GetValueOrDefault(string key, bool defaultValue) => Get(key, defaultValue, bool.Parse);
        public int GetValueOrDefault(string key, int defaultValue) => Get(key, defaultValue, s => int.Parse(s, Inv));
        public long GetValueOrDefault(string key, long defaultValue) => Get(key, defaultValue, s => long.Parse(s, Inv));
        public float GetValueOrDefault(string key, float defaultValue) => Get(key, defaultValue, s => float.Parse(s, Inv));
        public double GetValueOrDefault(string key, double defaultValue) => Get(key, defaultValue, s => double.Parse(s, Inv));
        public decimal GetValueOrDefault(string key, decimal defaultValue) => Get(key, defaultValue, s => decimal.Parse(s, Inv));
        public DateTime GetValueOrDefault(string key, DateTime defaultValue) => Get(key, defaultValue, s => DateTime.Parse(s, Inv, DateTimeStyles.RoundtripKind));
        public Guid GetValueOrDefault(string key, Guid defaultValue) => Get(key, defaultValue, Guid.Parse);

        public bool AddOrUpdateValue(string key, string value) => Set(key, value);
        public bool AddOrUpdateValue(string key, bool value) => Set(key, value ? "true" : "false");
        public bool AddOrUpdateValue(string key, int value) => Set(key, value.ToString(Inv));
        public bool AddOrUpdateValue(string key, long value) => Set(key, value.ToString(Inv));
        public bool AddOrUpdateValue(string key, float value) => Set(key, value.ToString("R", Inv));
        public bool AddOrUpdateValue(string key, double value) => Set(key, value.ToString("R", Inv));
        public bool AddOrUpdateValue(string key, decimal value) => Set(key, value.ToString(Inv));
        public bool AddOrUpdateValue(string key, DateTime value) => Set(key, value.ToString("O", Inv));
        public bool AddOrUpdateValue(string key, Guid value) => Set(key, value.ToString());

        public void Remove(string key)
        {
            lock (gate)
            {
                if (Values().Remove(key))
                    Save();
            }
        }

        public void Clear()
        {
            lock (gate)
            {
                Values().Clear();
                Save();
            }
        }

        public bool Contains(string key)
        {
            lock (gate)
                return Values().ContainsKey(key);
        }
    }
}
