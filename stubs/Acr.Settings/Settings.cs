// Stand-in for Acr.Settings (not served here): CrossSettings.Current is a real key-value store
// kept in the JSON file acr-settings.json under APPCLIENT_HOME (default ~/.appclient),
// loaded on first use and written on every change.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Acr.Settings
{
    public interface ISettings
    {
        T Get<T>(string key, T defaultValue = default(T));
        object GetValue(Type type, string key, object defaultValue = null);
        void Set<T>(string key, T value);
        void SetValue(string key, object value);
        bool Contains(string key);
        bool Remove(string key);
        void Clear();
    }

    public static class CrossSettings
    {
        static ISettings current;
        static readonly object gate = new object();

        public static ISettings Current
        {
            get { lock (gate) return current ?? (current = new FileSettings()); }
        }
    }

    class FileSettings : ISettings
    {
        readonly object gate = new object();
        JObject values;
        string loadedPath;

        static string FilePath
        {
            get
            {
                string home = Environment.GetEnvironmentVariable("APPCLIENT_HOME");
                if (string.IsNullOrEmpty(home))
                    home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".appclient");
                return Path.Combine(home, "acr-settings.json");
            }
        }

        JObject Values
        {
            get
            {
                string path = FilePath;
                if (values == null || path != loadedPath)
                {
                    // (re)load when first used or when APPCLIENT_HOME now names another folder
                    values = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
                    loadedPath = path;
                }
                return values;
            }
        }

        void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(loadedPath));
            File.WriteAllText(loadedPath, values.ToString(Formatting.Indented));
        }

        public T Get<T>(string key, T defaultValue = default(T))
        {
            return (T)GetValue(typeof(T), key, defaultValue);
        }

        public object GetValue(Type type, string key, object defaultValue = null)
        {
            lock (gate)
            {
                JToken token;
                if (!Values.TryGetValue(key, out token) || token.Type == JTokenType.Null)
                    return defaultValue;
                return token.ToObject(type);
            }
        }

        public void Set<T>(string key, T value)
        {
            SetValue(key, value);
        }

        public void SetValue(string key, object value)
        {
            lock (gate)
            {
                Values[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                Save();
            }
        }

        public bool Contains(string key)
        {
            lock (gate) return Values.ContainsKey(key);
        }

        public bool Remove(string key)
        {
            lock (gate)
            {
                bool removed = Values.Remove(key);
                if (removed) Save();
                return removed;
            }
        }

        public void Clear()
        {
            lock (gate)
            {
                Values.RemoveAll();
                Save();
            }
        }
    }
}
