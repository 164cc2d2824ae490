// Stand-in for the BepInEx plug-in loader, which no registry serves: the plugin attribute and base
// class, a ManualLogSource that writes to standard output, and a ConfigFile that really reads and
// writes its .cfg file (bool and KeyboardShortcut values).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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

    public static class Paths
    {
        /// <summary>Folder of the plugins' config files; BepInEx/config under the working folder, as in a game folder.</summary>
        public static string ConfigPath { get; set; } =
            Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName)
        {
            _sourceName = sourceName;
        }

        public void LogInfo(object data) => Write("Info", data);

        public void LogWarning(object data) => Write("Warning", data);

        public void LogError(object data) => Write("Error", data);

        private void Write(string level, object data)
        {
            System.Console.WriteLine($"[{level,-7}:{_sourceName}] {data}");
        }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// Holds only a main key: unlike BepInEx's KeyboardShortcut, this stub has no modifier keys, so
    /// IsDown looks at the main key alone.
    /// </summary>
    public struct KeyboardShortcut
    {
        public KeyboardShortcut(KeyCode mainKey)
        {
            MainKey = mainKey;
        }

        public KeyCode MainKey { get; }

        /// <summary>True in the frame in which the key is pressed.</summary>
        public bool IsDown() => MainKey != KeyCode.None && Input.GetKeyDown(MainKey);

        public override string ToString() => MainKey.ToString();
    }

    public abstract class ConfigEntryBase
    {
        internal ConfigEntryBase(ConfigFile file, string section, string key, string description)
        {
            ConfigFile = file;
            Section = section;
            Key = key;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public string Section { get; }
        public string Key { get; }
        public string Description { get; }

        internal abstract string Serialize();

        internal abstract void Deserialize(string text);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile file, string section, string key, T value, string description)
            : base(file, section, key, description)
        {
            _value = value;
        }

        /// <summary>Setting it saves the file while SaveOnConfigSet is true.</summary>
        public T Value
        {
            get => _value;
            // Stores and saves on every set, even when the value is unchanged, and raises no
            // SettingChanged event; BepInEx returns early for an equal value and raises
            // SettingChanged otherwise.
            set
            {
                _value = value;
                if (ConfigFile.SaveOnConfigSet)
                {
                    ConfigFile.Save();
                }
            }
        }

        internal override string Serialize() =>
            _value is bool flag ? (flag ? "true" : "false") : _value.ToString();

        internal override void Deserialize(string text)
        {
            Value = Parse(text);
        }

        internal static T Parse(string text)
        {
            object value = typeof(T) == typeof(KeyboardShortcut)
                ? new KeyboardShortcut(Enum.Parse<KeyCode>(text, ignoreCase: true))
                : Convert.ChangeType(text, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            return (T)value;
        }
    }

    public class ConfigFile
    {
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        /// <summary>The values in the file as last read, so that saving while binding loses none.</summary>
        private Dictionary<(string, string), string> _fileValues;

        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            _fileValues = ReadFile();
        }

        public string ConfigFilePath { get; }

        public bool SaveOnConfigSet { get; set; } = true;

        /// <summary>Takes the value already in the file, else the default, and writes the file.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            T value = _fileValues.TryGetValue((section, key), out string text)
                ? ConfigEntry<T>.Parse(text)
                : defaultValue;
            // Binding the same section and key twice adds a second entry here, whereas BepInEx
            // hands back the entry already bound.
            ConfigEntry<T> entry = new ConfigEntry<T>(this, section, key, value, description);
            _entries.Add(entry);
            Save();
            return entry;
        }

        /// <summary>Reads the file again into the bound entries.</summary>
        public void Reload()
        {
            _fileValues = ReadFile();
            foreach (ConfigEntryBase entry in _entries)
            {
                if (_fileValues.TryGetValue((entry.Section, entry.Key), out string text))
                {
                    entry.Deserialize(text);
                }
            }
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            using StreamWriter writer = new StreamWriter(ConfigFilePath);
            // Only bound entries are written, with no type or default-value comment lines; BepInEx
            // also writes back keys read from the file that nothing has bound.
            foreach (IGrouping<string, ConfigEntryBase> section in _entries.GroupBy(e => e.Section))
            {
                writer.WriteLine($"[{section.Key}]");
                foreach (ConfigEntryBase entry in section)
                {
                    writer.WriteLine();
                    writer.WriteLine($"## {entry.Description}");
                    writer.WriteLine($"{entry.Key} = {entry.Serialize()}");
                }
                writer.WriteLine();
            }
        }

        private Dictionary<(string, string), string> ReadFile()
        {
            Dictionary<(string, string), string> values = new Dictionary<(string, string), string>();
            if (!File.Exists(ConfigFilePath))
            {
                return values;
            }
            string section = "";
            foreach (string rawLine in File.ReadAllLines(ConfigFilePath))
            {
                string line = rawLine.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (!line.StartsWith("#") && equals > 0)
                {
                    values[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
                }
            }
            return values;
        }
    }
}
