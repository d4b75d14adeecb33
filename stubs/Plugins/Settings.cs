// Stands in for the Plugin.Settings package (CrossSettings, ISettings): the app's settings kept
// as SharedPreferences keeps them, in one XML file of typed values under the phone's data
// folder (AndroidHost.Phone.DataDirectory), read on first use and written on each change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        bool GetValueOrDefault(string key, bool defaultValue);
        double GetValueOrDefault(string key, double defaultValue);
        Guid GetValueOrDefault(string key, Guid defaultValue);
        DateTime GetValueOrDefault(string key, DateTime defaultValue);
        float GetValueOrDefault(string key, float defaultValue);
        int GetValueOrDefault(string key, int defaultValue);
        string GetValueOrDefault(string key, string defaultValue);
        long GetValueOrDefault(string key, long defaultValue);
        decimal GetValueOrDefault(string key, decimal defaultValue);

        bool AddOrUpdateValue(string key, bool value);
        bool AddOrUpdateValue(string key, double value);
        bool AddOrUpdateValue(string key, Guid value);
        bool AddOrUpdateValue(string key, DateTime value);
        bool AddOrUpdateValue(string key, float value);
        bool AddOrUpdateValue(string key, int value);
        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, long value);
        bool AddOrUpdateValue(string key, decimal value);

        void Remove(string key);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        private static readonly Lazy<ISettings> implementation = new Lazy<ISettings>(() => new SettingsImplementation());

        public static ISettings Current
        {
            get { return implementation.Value; }
        }
    }

    internal class SettingsImplementation : ISettings
    {
        // Element name in the file for each type kept.
        private static readonly Dictionary<Type, string> tags = new Dictionary<Type, string>
        {
            { typeof(bool), "boolean" },
            { typeof(double), "double" },
            { typeof(Guid), "guid" },
            { typeof(DateTime), "datetime" },
            { typeof(float), "float" },
            { typeof(int), "int" },
            { typeof(string), "string" },
            { typeof(long), "long" },
            { typeof(decimal), "decimal" }
        };

        private readonly object gate = new object();
        private Dictionary<string, object> values;

        private string FilePath
        {
            get { return Path.Combine(AndroidHost.Phone.DataDirectory, "shared_prefs.xml"); }
        }

        public bool GetValueOrDefault(string key, bool defaultValue) { return Get(key, defaultValue); }
        public double GetValueOrDefault(string key, double defaultValue) { return Get(key, defaultValue); }
        public Guid GetValueOrDefault(string key, Guid defaultValue) { return Get(key, defaultValue); }
        public DateTime GetValueOrDefault(string key, DateTime defaultValue) { return Get(key, defaultValue); }
        public float GetValueOrDefault(string key, float defaultValue) { return Get(key, defaultValue); }
        public int GetValueOrDefault(string key, int defaultValue) { return Get(key, defaultValue); }
        public string GetValueOrDefault(string key, string defaultValue) { return Get(key, defaultValue); }
        public long GetValueOrDefault(string key, long defaultValue) { return Get(key, defaultValue); }
        public decimal GetValueOrDefault(string key, decimal defaultValue) { return Get(key, defaultValue); }

        public bool AddOrUpdateValue(string key, bool value) { return Set(key, value); }
        public bool AddOrUpdateValue(string key, double value) { return Set(key, value); }
        public bool AddOrUpdateValue(string key, Guid value) { return Set(key, value); }
        public bool AddOrUpdateValue(string key, DateTime value) { return Set(key, value); }
        public bool AddOrUpdateValue(string key, float value) { return Set(key, value); }
        public bool AddOrUpdateValue(string key, int value) { return Set(key, value); }
        public bool AddOrUpdateValue(string key, string value) { return Set(key, value); }
        public bool AddOrUpdateValue(string key, long value) { return Set(key, value); }
        public bool AddOrUpdateValue(string key, decimal value) { return Set(key, value); }

        public void Remove(string key)
        {
            lock (gate)
            {
                if (Values.Remove(key))
                    Save();
            }
        }

        /// <summary>
        /// A value kept with another type than the one asked for fails the cast, as a
        /// SharedPreferences getter of the wrong type does.
        /// </summary>
        private T Get<T>(string key, T defaultValue)
        {
            lock (gate)
            {
                object value;
                return Values.TryGetValue(key, out value) ? (T)value : defaultValue;
            }
        }

        private bool Set(string key, object value)
        {
            lock (gate)
            {
                Values[key] = value;
                Save();
                return true;
            }
        }

        private Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                        foreach (XElement element in XDocument.Load(FilePath).Root.Elements())
                            values[(string)element.Attribute("name")] = Parse(element);
                }
                return values;
            }
        }

        /// <summary>
        /// Each value becomes one element, named by its type, inside a map root, the shape of a
        /// SharedPreferences file. Unlike Android's SharedPreferences, which keeps only boolean,
        /// int, long, float, string and string-set values, this stub also writes double, guid,
        /// datetime and decimal elements.
        /// </summary>
        private void Save()
        {
            var map = new XElement("map", values.Select(pair =>
            {
                var element = new XElement(tags[pair.Value.GetType()], new XAttribute("name", pair.Key));
                if (pair.Value is string text)
                    element.Value = text;
                else
                    element.SetAttributeValue("value", Format(pair.Value));
                return element;
            }));
            new XDocument(map).Save(FilePath);
        }

        private static string Format(object value)
        {
            switch (value)
            {
                case bool b:
                    return b ? "true" : "false";
                case DateTime d:
                    return d.ToString("o", CultureInfo.InvariantCulture);
                case double d:
                    return d.ToString("R", CultureInfo.InvariantCulture);
                case float f:
                    return f.ToString("R", CultureInfo.InvariantCulture);
                default:
                    return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
            }
        }

        private static object Parse(XElement element)
        {
            string value = (string)element.Attribute("value");
            switch (element.Name.LocalName)
            {
                case "boolean":
                    return bool.Parse(value);
                case "double":
                    return double.Parse(value, CultureInfo.InvariantCulture);
                case "guid":
                    return Guid.Parse(value);
                case "datetime":
                    return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                case "float":
                    return float.Parse(value, CultureInfo.InvariantCulture);
                case "int":
                    return int.Parse(value, CultureInfo.InvariantCulture);
                case "long":
                    return long.Parse(value, CultureInfo.InvariantCulture);
                case "decimal":
                    return decimal.Parse(value, CultureInfo.InvariantCulture);
                default:
                    return element.Value;
            }
        }
    }
}
