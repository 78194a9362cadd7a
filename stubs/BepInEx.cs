// Stand-in for BepInEx 5, the plug-in loader the game runs under: BaseUnityPlugin, BepInPlugin,
// Paths, the chainloader's plug-in table, ManualLogSource, and a ConfigFile that really writes and
// reads its "[Section] / Key = Value" .cfg file, with ConfigEntry, ConfigDescription, the acceptable
// value list and range, and KeyboardShortcut.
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
        public string GUID { get; }
        public string Name { get; }
        /// <summary>
        /// The version argument is dropped in this stub, while BepInEx's attribute keeps it as a
        /// Version property.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; }
    }

    public static class Paths
    {
        /// <summary>
        /// This is a settable field starting under the working directory. In BepInEx the loader
        /// sets this path, and plug-ins cannot assign it.
        /// </summary>
        public static string BepInExRootPath = Path.Combine(Environment.CurrentDirectory, "BepInEx");
        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var meta = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), true);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos = new Dictionary<string, PluginInfo>();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        /// <summary>Every line logged by any source, and a listener a host can set to print them.</summary>
        public static readonly List<string> History = new List<string>();
        public static Action<string> Listener;
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        private void Log(string level, object data)
        {
            string line = $"[{level,-7}:{SourceName}] {data}";
            History.Add(line);
            Listener?.Invoke(line);
        }

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    /// <summary>A value outside the list becomes the list's first value.</summary>
    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        public T[] AcceptableValues { get; }
        /// <summary>
        /// There is no check for an empty list. BepInEx throws in the constructor, while this stub
        /// fails only later, in Clamp, with an index error.
        /// </summary>
        public AcceptableValueList(params T[] acceptableValues) { AcceptableValues = acceptableValues; }
        public override object Clamp(object value) => value is T v && AcceptableValues.Contains(v) ? v : AcceptableValues[0];
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }
        /// <summary>
        /// There is no check that the minimum is not above the maximum, which BepInEx's range
        /// rejects in its constructor.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }
        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0) return MinValue;
            if (MaxValue.CompareTo(value) < 0) return MaxValue;
            return value;
        }
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) { Description = description; AcceptableValues = acceptableValues; }
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; protected set; }
        public string Key { get; protected set; }
        public ConfigDescription Description { get; protected set; }
        public abstract string SerializedValue { get; set; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile _file;
        private T _value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
        {
            _file = file; Section = section; Key = key; Description = description ?? new ConfigDescription("");
            _value = ClampValue(defaultValue);
        }

        public T Value
        {
            get => _value;
            set
            {
                T v = ClampValue(value);
                if (Equals(v, _value)) return;
                _value = v;
                // Every change saves at once and raises no SettingChanged event. BepInEx raises
                // that event and saves only while the file's SaveOnConfigSet is on.
                _file.Save();
            }
        }

        private T ClampValue(T v) => Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(v) : v;

        public override string SerializedValue
        {
            get => TomlTypeConverter.ToString(_value);
            // Only a FormatException is swallowed, and with no log line. BepInEx catches any parse
            // failure and logs a warning, whereas here an OverflowException from int.Parse or an
            // ArgumentException from a bad shortcut name escapes from Bind.
            set { try { _value = ClampValue((T)TomlTypeConverter.FromString(value, typeof(T))); } catch (FormatException) { } }
        }
    }

    internal static class TomlTypeConverter
    {
        public static string ToString(object value) => value switch
        {
            bool b => b ? "true" : "false",
            float f => f.ToString("R", CultureInfo.InvariantCulture),
            IFormattable x => x.ToString(null, CultureInfo.InvariantCulture),
            KeyboardShortcut k => k.Serialize(),
            _ => value?.ToString() ?? ""
        };

        public static object FromString(string text, Type type)
        {
            if (type == typeof(string)) return text;
            if (type == typeof(bool)) return bool.Parse(text);
            if (type == typeof(int)) return int.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(float)) return float.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(KeyboardShortcut)) return KeyboardShortcut.Deserialize(text);
            // Enums, long and double all end up here, so their stored text is ignored and the
            // default stays. BepInEx converts enums and its other built-in types.
            throw new FormatException("Unsupported config type " + type);
        }
    }

    public class ConfigFile
    {
        private readonly Dictionary<(string, string), string> _orphans = new Dictionary<(string, string), string>();
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        public string ConfigFilePath { get; }

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath)) Reload();
            else if (saveOnInit) Save();
        }

        private void Reload()
        {
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim(); continue; }
                int eq = line.IndexOf('=');
                if (eq > 0) _orphans[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var existing = _entries.FirstOrDefault(e => e.Section == section && e.Key == key);
            if (existing != null) return (ConfigEntry<T>)existing;
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
            if (_orphans.TryGetValue((section, key), out string stored))
            {
                entry.SerializedValue = stored;
                _orphans.Remove((section, key));
            }
            _entries.Add(entry);
            Save();
            return entry;
        }

        public void Save()
        {
            var sb = new StringBuilder();
            foreach (var group in _entries.GroupBy(e => e.Section))
            {
                sb.Append('[').Append(group.Key).AppendLine("]").AppendLine();
                foreach (var e in group)
                {
                    sb.Append("## ").AppendLine(e.Description.Description);
                    sb.Append(e.Key).Append(" = ").AppendLine(e.SerializedValue).AppendLine();
                }
            }
            foreach (var kv in _orphans)
                sb.Append('[').Append(kv.Key.Item1).AppendLine("]").Append(kv.Key.Item2).Append(" = ").AppendLine(kv.Value).AppendLine();
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }
    }

    public struct KeyboardShortcut : IEquatable<KeyboardShortcut>
    {
        private readonly KeyCode[] _modifiers;
        public KeyCode MainKey { get; }
        public IEnumerable<KeyCode> Modifiers => _modifiers ?? Array.Empty<KeyCode>();
        public static readonly KeyboardShortcut Empty = new KeyboardShortcut(KeyCode.None);

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            _modifiers = modifiers ?? Array.Empty<KeyCode>();
        }

        /// <summary>True in the frame the main key goes down while every modifier is held.</summary>
        public bool IsDown() => MainKey != KeyCode.None && Input.GetKeyDown(MainKey) && Modifiers.All(Input.GetKey);

        public override string ToString() =>
            MainKey == KeyCode.None ? "Not set" : string.Join(" + ", Modifiers.Append(MainKey));

        internal string Serialize() => MainKey == KeyCode.None ? "None" : string.Join(" + ", Modifiers.Append(MainKey));

        internal static KeyboardShortcut Deserialize(string text)
        {
            var keys = text.Split('+').Select(p => (KeyCode)Enum.Parse(typeof(KeyCode), p.Trim())).ToArray();
            return keys.Length == 0 ? Empty : new KeyboardShortcut(keys[keys.Length - 1], keys.Take(keys.Length - 1).ToArray());
        }

        public bool Equals(KeyboardShortcut other) => MainKey == other.MainKey && Modifiers.SequenceEqual(other.Modifiers);
        public override bool Equals(object obj) => obj is KeyboardShortcut k && Equals(k);
        public override int GetHashCode() => (int)MainKey;
    }
}
