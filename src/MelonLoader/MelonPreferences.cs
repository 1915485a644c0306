using System;
using System.Collections.Generic;
using BepInEx.Configuration;

namespace MelonLoader
{
    /// <summary>
    /// Preferences kept in the plugin's BepInEx config file: a category is a section, and each entry is
    /// a config entry of that section.
    /// </summary>
    public static class MelonPreferences
    {
        /// <summary>The started plugin's config file.</summary>
        internal static ConfigFile File;

        public static MelonPreferences_Category CreateCategory(string identifier, string displayName)
        {
            return new MelonPreferences_Category(File, identifier);
        }
    }

    public class MelonPreferences_Category
    {
        private readonly ConfigFile _file;

        internal MelonPreferences_Category(ConfigFile file, string identifier)
        {
            _file = file;
            Identifier = identifier;
        }

        public string Identifier { get; }

        public List<MelonPreferences_Entry> Entries { get; } = new List<MelonPreferences_Entry>();

        /// <summary>
        /// The entry in this category's section, with its description and value range; a value already
        /// in the file is read back. BepInEx always writes the value, so dontSaveDefault changes nothing.
        /// </summary>
        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T defaultValue, string displayName = null,
            string description = null, bool isHidden = false, bool dontSaveDefault = false,
            AcceptableValueBase validator = null)
        {
            ConfigEntry<T> raw = _file.Bind(new ConfigDefinition(Identifier, identifier), defaultValue,
                new ConfigDescription(description ?? "", validator));
            MelonPreferences_Entry<T> entry = new MelonPreferences_Entry<T>(raw, displayName ?? identifier, isHidden);
            Entries.Add(entry);
            return entry;
        }

        public void SaveToFile(bool printmsg = true)
        {
            _file.Save();
        }
    }

    public abstract class MelonPreferences_Entry
    {
        protected MelonPreferences_Entry(ConfigEntryBase raw, string displayName, bool isHidden)
        {
            Raw = raw;
            DisplayName = displayName;
            IsHidden = isHidden;
        }

        /// <summary>The BepInEx config entry behind this preference.</summary>
        public ConfigEntryBase Raw { get; }

        public string DisplayName { get; }

        public bool IsHidden { get; }
    }

    public class MelonPreferences_Entry<T> : MelonPreferences_Entry
    {
        internal MelonPreferences_Entry(ConfigEntry<T> raw, string displayName, bool isHidden)
            : base(raw, displayName, isHidden)
        {
        }

        public T Value
        {
            get => ((ConfigEntry<T>)Raw).Value;
            set => ((ConfigEntry<T>)Raw).Value = value;
        }

        /// <summary>The config entry's default, as an object.</summary>
        public object DefaultValue => Raw.DefaultValue;
    }
}

namespace MelonLoader.Preferences
{
    /// <summary>Keeps an entry's values between min and max.</summary>
    public class ValueRange<T> : AcceptableValueRange<T> where T : IComparable
    {
        public ValueRange(T min, T max) : base(min, max)
        {
        }
    }
}
