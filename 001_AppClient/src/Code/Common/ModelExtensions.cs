using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AppClient.Code.Common
{
    /// <summary>
    /// Copying and converting the cache models by their public property names.
    /// </summary>
    public static class ModelExtensions
    {
        private static IEnumerable<PropertyInfo> Writable(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0);
        }

        private static object Default(Type type)
        {
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        /// <summary>
        /// Converts value to type: as it is when it fits, a JToken through ToObject, an enum from its
        /// number or name, anything else through Convert.
        /// </summary>
        private static object To(object value, Type type)
        {
            if (value == null) return Default(type);
            if (type.IsInstanceOfType(value)) return value;
            if (value is JToken token) return token.ToObject(type);
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsEnum) return value is string s ? Enum.Parse(target, s) : Enum.ToObject(target, value);
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The object itself when it already is a T (no copy); otherwise a T made from its JSON, so a
        /// List of one model becomes a List of another with the same field names. Null gives default.
        /// </summary>
        public static T ChangeType<T>(this object obj)
        {
            if (obj == null) return default(T);
            if (obj is T t) return t;
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(obj));
        }

        /// <summary>
        /// Copies onto target every property of src (same name) whose value is not its type's
        /// default: null strings, 0 numbers and DateTime.MinValue leave the target's value in place.
        /// </summary>
        public static void MergeModel<T>(this T target, object src)
        {
            if (target == null || src == null) return;
            Type srcType = src.GetType();
            foreach (PropertyInfo p in Writable(target.GetType()))
            {
                PropertyInfo sp = srcType.GetProperty(p.Name, BindingFlags.Public | BindingFlags.Instance);
                if (sp == null || !sp.CanRead || sp.GetIndexParameters().Length > 0) continue;
                object value = sp.GetValue(src);
                if (value == null || value.Equals(Default(sp.PropertyType))) continue;
                p.SetValue(target, To(value, p.PropertyType));
            }
        }

        /// <summary>
        /// Sets the named properties to the given values (converted to each property's type); names
        /// the model lacks are skipped.
        /// </summary>
        public static void UpdateModel(this object target, Dictionary<string, object> values)
        {
            if (target == null || values == null) return;
            Type type = target.GetType();
            foreach (var kv in values)
            {
                PropertyInfo p = type.GetProperty(kv.Key, BindingFlags.Public | BindingFlags.Instance);
                if (p == null || !p.CanWrite) continue;
                p.SetValue(target, To(kv.Value, p.PropertyType));
            }
        }

        /// <summary>
        /// A new T with the properties that src has under the same names and types.
        /// </summary>
        public static T ConvertToModel<T>(this object src) where T : new()
        {
            if (src == null) return default(T);
            T model = new T();
            Type srcType = src.GetType();
            foreach (PropertyInfo p in Writable(typeof(T)))
            {
                PropertyInfo sp = srcType.GetProperty(p.Name, BindingFlags.Public | BindingFlags.Instance);
                if (sp == null || !sp.CanRead || sp.GetIndexParameters().Length > 0 || !p.PropertyType.IsAssignableFrom(sp.PropertyType)) continue;
                p.SetValue(model, sp.GetValue(src));
            }
            return model;
        }

        public static List<T> ConvertToModels<T, TSrc>(this List<TSrc> list) where T : new()
        {
            return list == null ? new List<T>() : list.Select(m => m.ConvertToModel<T>()).ToList();
        }
    }
}
