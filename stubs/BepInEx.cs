// Stand-in for the mod loader BepInEx, which can't be had here: the plug-in attributes, the
// plug-in base class and its config file, as the plug-in calls them. Paths.ConfigPath is set by
// the host's part (the loader).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// Name and Version are dropped here, while BepInEx keeps both on the attribute.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) => this.GUID = GUID;
        public string GUID { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        /// <summary>
        /// The process name is ignored here, so nothing limits where the plug-in loads; BepInEx
        /// loads a plug-in with this attribute only in the named process.
        /// </summary>
        public BepInProcess(string ProcessName) { }
    }

    public static class Paths
    {
        public static string ConfigPath { get; set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin() =>
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, GetType().GetCustomAttribute<BepInPlugin>().GUID + ".cfg"));

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>Keeps the bound entries in a file of [Section] headings and Key = value lines.</summary>
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<(string, string), ConfigEntryBase> entries = new Dictionary<(string, string), ConfigEntryBase>();
        private Dictionary<(string, string), string> fileValues;

        public ConfigFile(string path)
        {
            this.path = path;
            Read();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>A value already in the file wins over the default; a key bound again gives the same entry.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            if (!entries.TryGetValue((section, key), out var entry))
            {
                entry = new ConfigEntry<T>(this, new ConfigDefinition(section, key), defaultValue, configDescription);
                entries[(section, key)] = entry;
                if (fileValues.TryGetValue((section, key), out var text))
                    entry.SetSerialized(text);
                Save();
            }
            return (ConfigEntry<T>)entry;
        }

        /// <summary>Reads the file again; each entry whose value changed raises SettingChanged.</summary>
        public void Reload()
        {
            Read();
            foreach (var pair in entries)
                if (fileValues.TryGetValue(pair.Key, out var text))
                    pair.Value.SetSerialized(text);
        }

        private void Read()
        {
            fileValues = new Dictionary<(string, string), string>();
            if (!File.Exists(path))
                return;
            string section = "";
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.Contains('='))
                {
                    var pair = line.Split('=', 2);
                    fileValues[(section, pair[0].Trim())] = pair[1].Trim();
                }
            }
        }

        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var text = new StringBuilder();
            foreach (var section in entries.Values.GroupBy(e => e.Definition.Section))
            {
                text.AppendLine($"[{section.Key}]").AppendLine();
                // Only the description is written above each key; BepInEx also writes the
                // setting's type, its default and its acceptable values.
                foreach (var entry in section)
                    text.AppendLine($"## {entry.Description.Description}").AppendLine($"{entry.Definition.Key} = {entry.Serialized}").AppendLine();
            }
            File.WriteAllText(path, text.ToString());
        }
    }

    public class ConfigDefinition
    {
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public string Section { get; }
        public string Key { get; }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T min, max;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            min = minValue;
            max = maxValue;
        }

        public override object Clamp(object value) =>
            min.CompareTo(value) > 0 ? min : max.CompareTo(value) < 0 ? max : value;
    }

    public abstract class ConfigEntryBase
    {
        public ConfigDefinition Definition { get; protected set; }
        public ConfigDescription Description { get; protected set; }
        public abstract object BoxedValue { get; set; }

        internal string Serialized => BoxedValue is bool b ? (b ? "true" : "false") : Convert.ToString(BoxedValue, CultureInfo.InvariantCulture);

        /// <summary>A value that is not of the entry's type leaves the entry as it is.</summary>
        internal void SetSerialized(string text)
        {
            try
            {
                BoxedValue = Convert.ChangeType(text, BoxedValue.GetType(), CultureInfo.InvariantCulture);
            }
            catch (FormatException) { }
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile file;
        private T value;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
        {
            this.file = file;
            Definition = definition;
            Description = description;
            value = defaultValue;
        }

        public event EventHandler SettingChanged;

        /// <summary>Kept within the acceptable values; a change is saved and raises SettingChanged.</summary>
        public T Value
        {
            get => value;
            set
            {
                if (Description.AcceptableValues != null)
                    value = (T)Description.AcceptableValues.Clamp(value);
                if (EqualityComparer<T>.Default.Equals(this.value, value))
                    return;
                this.value = value;
                file.Save();
                SettingChanged?.Invoke(this, new SettingChangedEventArgs(this));
            }
        }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }
    }

    public sealed class SettingChangedEventArgs : EventArgs
    {
        public SettingChangedEventArgs(ConfigEntryBase changedSetting) => ChangedSetting = changedSetting;
        public ConfigEntryBase ChangedSetting { get; }
    }
}
