// Stand-in for BepInEx 6 (IL2CPP): plugin attributes, BasePlugin, the chainloader that loads a plugin type,
// a log source writing to the console, and config files that keep their values in a plain text file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }

        public string Name { get; }

        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2
        }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }

        public string DependencyGUID { get; }

        public DependencyFlags Flags { get; }
    }

    public static class Paths
    {
        /// <summary>The folder of the plugins' config files, set by a host.</summary>
        public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }

        public object Instance { get; internal set; }
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        private static GameObject _keeper;

        protected BasePlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Log = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false);
        }

        public ManualLogSource Log { get; }

        public ConfigFile Config { get; }

        public abstract void Load();

        /// <summary>Puts T on the one GameObject that the loader keeps for plugins.</summary>
        public T AddComponent<T>() where T : Component
        {
            // BepInEx registers T with the IL2CPP runtime first and keeps its manager object
            // across scene loads; here T is only added to a plain GameObject.
            if (_keeper == null)
            {
                _keeper = new GameObject("BepInEx_Manager");
            }
            return _keeper.AddComponent<T>();
        }
    }

    public class IL2CPPChainloader
    {
        public static IL2CPPChainloader Instance { get; } = new IL2CPPChainloader();

        public Dictionary<string, PluginInfo> Plugins { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>Loads a plugin type as BepInEx does: reads its BepInPlugin, creates it, records it, calls Load.</summary>
        public BasePlugin Load(Type pluginType)
        {
            // The real chainloader finds plugins in assemblies, checks their BepInDependency
            // entries and skips a second plugin whose GUID is already loaded; this loads the given
            // type at once, and a repeated GUID replaces the earlier record.
            BepInPlugin metadata = pluginType.GetCustomAttribute<BepInPlugin>();
            BasePlugin plugin = (BasePlugin)Activator.CreateInstance(pluginType);
            Plugins[metadata.GUID] = new PluginInfo { Metadata = metadata, Instance = plugin };
            plugin.Load();
            return plugin;
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        /// <summary>
        /// Writes straight to the console, while BepInEx hands messages to its log listeners.
        /// </summary>
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{SourceName}] {data}");

        public void LogWarning(object data) => Console.WriteLine($"[Warning:{SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public sealed record ConfigDefinition(string Section, string Key);

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);

        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue)
        {
            // BepInEx throws an ArgumentException when minValue is not below maxValue; this stub
            // accepts any pair.
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }

        public T MaxValue { get; }

        public override object Clamp(object value)
        {
            T v = (T)value;
            return v.CompareTo(MinValue) < 0 ? MinValue : v.CompareTo(MaxValue) > 0 ? MaxValue : v;
        }

        public override string ToDescriptionString() =>
            string.Format(CultureInfo.InvariantCulture, "# Acceptable value range: From {0} to {1}", MinValue, MaxValue);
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

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
        {
            ConfigFile = file;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description ?? new ConfigDescription("");
        }

        public ConfigFile ConfigFile { get; }

        public ConfigDefinition Definition { get; }

        public Type SettingType { get; }

        public object DefaultValue { get; }

        public ConfigDescription Description { get; }

        public abstract object BoxedValue { get; set; }

        /// <summary>Strings are escaped so that they stay on one line; numbers use the invariant culture.</summary>
        public string GetSerializedValue()
        {
            object value = BoxedValue;
            if (value is string text)
            {
                return text.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r");
            }
            return value is bool flag ? (flag ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>A value that does not read as the setting's type leaves the setting as it is.</summary>
        public void SetSerializedValue(string value)
        {
            try
            {
                BoxedValue = SettingType == typeof(string) ? Unescape(value)
                    : SettingType.IsEnum ? Enum.Parse(SettingType, value, true)
                    : Convert.ChangeType(value, SettingType, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException)
            {
            }
        }

        private static string Unescape(string value)
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (c == '\\' && i + 1 < value.Length)
                {
                    char next = value[++i];
                    c = next == 'n' ? '\n' : next == 'r' ? '\r' : next;
                }
                text.Append(c);
            }
            return text.ToString();
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(file, definition, typeof(T), defaultValue, description)
        {
            _value = Accept(defaultValue);
        }

        /// <summary>Kept within the acceptable values; a change is saved.</summary>
        public T Value
        {
            get => _value;
            set
            {
                value = Accept(value);
                if (!Equals(_value, value))
                {
                    _value = value;
                    ConfigFile.OnSettingChanged();
                }
            }
        }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }

        private T Accept(T value) => Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;
    }

    public class ConfigFile
    {
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        /// <summary>Values read from the file for settings that are not bound yet.</summary>
        private readonly Dictionary<ConfigDefinition, string> _unbound = new Dictionary<ConfigDefinition, string>();

        /// <summary>Reads the file when it is there.</summary>
        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath))
            {
                string section = "";
                foreach (string raw in File.ReadAllLines(configPath))
                {
                    string line = raw.Trim();
                    int equals = line.IndexOf('=');
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        section = line.Substring(1, line.Length - 2).Trim();
                    }
                    else if (!line.StartsWith("#") && equals > 0)
                    {
                        _unbound[new ConfigDefinition(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
                    }
                }
            }
            if (saveOnInit)
            {
                Save();
            }
        }

        public string ConfigFilePath { get; }

        /// <summary>The setting, with the value that the file holds for it, else its default.</summary>
        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            ConfigEntryBase known = _entries.FirstOrDefault(e => e.Definition == configDefinition);
            if (known != null)
            {
                return (ConfigEntry<T>)known;
            }

            ConfigEntry<T> entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
            _entries.Add(entry);
            if (_unbound.Remove(configDefinition, out string value))
            {
                entry.SetSerializedValue(value);
            }
            OnSettingChanged();
            return entry;
        }

        /// <summary>Every set value is written at once.</summary>
        internal void OnSettingChanged()
        {
            // Always saves; BepInEx saves only while SaveOnConfigSet is true, which is its
            // default, and it also raises SettingChanged, which this stub lacks.
            Save();
        }

        /// <summary>Writes every setting by section, each with its description, range and default.</summary>
        public void Save()
        {
            StringBuilder text = new StringBuilder();
            foreach (IGrouping<string, ConfigEntryBase> section in _entries.GroupBy(e => e.Definition.Section))
            {
                text.Append('[').Append(section.Key).Append("]\n\n");
                foreach (ConfigEntryBase entry in section)
                {
                    text.Append("## ").Append(entry.Description.Description).Append('\n');
                    text.Append("# Setting type: ").Append(entry.SettingType.Name).Append('\n');
                    text.Append("# Default value: ").Append(string.Format(CultureInfo.InvariantCulture, "{0}", entry.DefaultValue)).Append('\n');
                    if (entry.Description.AcceptableValues != null)
                    {
                        text.Append(entry.Description.AcceptableValues.ToDescriptionString()).Append('\n');
                    }
                    text.Append(entry.Definition.Key).Append(" = ").Append(entry.GetSerializedValue()).Append("\n\n");
                }
            }
            foreach (KeyValuePair<ConfigDefinition, string> pair in _unbound)
            {
                text.Append('[').Append(pair.Key.Section).Append("]\n").Append(pair.Key.Key).Append(" = ").Append(pair.Value).Append("\n\n");
            }

            string folder = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            File.WriteAllText(ConfigFilePath, text.ToString());
        }
    }
}
