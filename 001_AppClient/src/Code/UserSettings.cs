/*
 * Wraps Acr.Settings in static helpers over one CrossSettings.Current instance, fetched on first
 * use.
 */
using System;
using System.Collections.Generic;
using Acr.Settings;

namespace AppClient.Code
{
    public class UserSettings
    {
        private static ISettings _Settings = null;

        public static ISettings Settings => _Settings ?? (_Settings = CrossSettings.Current);

        public static void ClearAllSettings()
        {
            Settings.Clear();
        }

        /// <summary>
        /// A call picks Set&lt;T&gt; unless the argument's static type is object; for example,
        /// Set("k", 5) resolves to Set&lt;int&gt;.
        /// </summary>
        public static void Set(string key, object value)
        {
            Settings.SetValue(key, value);
        }

        public static void Set<T>(string key, T value)
        {
            Settings.Set<T>(key, value);
        }

        public static bool Remove(string key)
        {
            return Settings.Remove(key);
        }

        /// <summary>
        /// Checks Contains first and returns default(T) for a missing key, so a missing key and a
        /// stored default value look the same, for example 0 for int.
        /// </summary>
        public static T Get<T>(string key)
        {
            if (Settings.Contains(key))
            {
                return Settings.Get<T>(key, default(T));
            }
            else
                return default(T);

        }

        public static bool Contains(string key)
        {
            return Settings.Contains(key);
        }

        /// <summary>
        /// Returns null for a missing key; otherwise GetValue reads the stored value as the given
        /// type.
        /// </summary>
        public static object Get(Type type, string key)
        {
            if (Settings.Contains(key))
            {
                return Settings.GetValue(type, key, null);
            }
            else
                return null;

        }
    }
}
