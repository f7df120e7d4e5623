// Stand-in for the BepInEx loader: config files in BepInEx's text format and their typed entries.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public string Section { get; }
        public string Key { get; }

        /// <summary>
        /// Section and key are taken as given. BepInEx's ConfigDefinition throws an
        /// ArgumentException for a section or key holding characters such as '=', '[' or a newline,
        /// or with surrounding whitespace; this stub makes no such check.
        /// </summary>
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public bool Equals(ConfigDefinition other)
        {
            return other != null && Section == other.Section && Key == other.Key;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ConfigDefinition);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Section, Key);
        }
    }

    public class ConfigDescription
    {
        public string Description { get; }

        public ConfigDescription(string description)
        {
            Description = description;
        }
    }

    public sealed class SettingChangedEventArgs : EventArgs
    {
        public ConfigEntryBase ChangedSetting { get; }

        public SettingChangedEventArgs(ConfigEntryBase changedSetting)
        {
            ChangedSetting = changedSetting;
        }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
        {
            ConfigFile = configFile;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description;
        }

        internal static string ToText(object value)
        {
            return value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        // A value that does not read leaves the entry as it was.
        internal static bool TryParse(string text, Type type, out object value)
        {
            try
            {
                value = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                value = null;
                return false;
            }
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        public event EventHandler SettingChanged;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, T value, ConfigDescription description)
            : base(configFile, definition, typeof(T), defaultValue, description)
        {
            _value = value;
        }

        public T Value
        {
            get { return _value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value))
                {
                    return;
                }
                _value = value;
                ConfigFile.OnSettingChanged(this);
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override object BoxedValue
        {
            get { return Value; }
            set { Value = (T)value; }
        }
    }

    public class ConfigFile
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        // Values read from the file for keys nobody has bound yet; they are written back on save.
        private readonly Dictionary<ConfigDefinition, string> _orphans = new Dictionary<ConfigDefinition, string>();
        private readonly BepInPlugin _owner;
        private bool _reloading;

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        public event EventHandler<SettingChangedEventArgs> SettingChanged;
        public event EventHandler ConfigReloaded;

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata = null)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            _owner = ownerMetadata;
            if (File.Exists(ConfigFilePath))
            {
                Read();
            }
            else if (saveOnInit)
            {
                Save();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var definition = new ConfigDefinition(section, key);
            if (_entries.TryGetValue(definition, out ConfigEntryBase bound))
            {
                return (ConfigEntry<T>)bound;
            }
            T value = defaultValue;
            if (_orphans.TryGetValue(definition, out string text) && ConfigEntryBase.TryParse(text, typeof(T), out object read))
            {
                value = (T)read;
            }
            _orphans.Remove(definition);
            var entry = new ConfigEntry<T>(this, definition, defaultValue, value, new ConfigDescription(description));
            _entries[definition] = entry;
            if (SaveOnConfigSet)
            {
                Save();
            }
            return entry;
        }

        public void Reload()
        {
            _reloading = true;
            try
            {
                Read();
            }
            finally
            {
                _reloading = false;
            }
            ConfigReloaded?.Invoke(this, EventArgs.Empty);
        }

        public void Save()
        {
            var text = new StringBuilder();
            if (_owner != null)
            {
                text.AppendLine($"## Settings file was created by plugin {_owner.Name} v{_owner.Version}");
                text.AppendLine($"## Plugin GUID: {_owner.GUID}");
                text.AppendLine();
            }
            var all = _entries.Keys.Concat(_orphans.Keys);
            foreach (var section in all.GroupBy(d => d.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                text.AppendLine("[" + section.Key + "]");
                text.AppendLine();
                foreach (ConfigDefinition d in section.OrderBy(d => d.Key, StringComparer.Ordinal))
                {
                    if (_entries.TryGetValue(d, out ConfigEntryBase e))
                    {
                        foreach (string line in (e.Description.Description ?? "").Split('\n'))
                        {
                            text.AppendLine("## " + line.TrimEnd('\r'));
                        }
                        text.AppendLine("# Setting type: " + e.SettingType.Name);
                        text.AppendLine("# Default value: " + ConfigEntryBase.ToText(e.DefaultValue));
                        text.AppendLine(d.Key + " = " + ConfigEntryBase.ToText(e.BoxedValue));
                    }
                    else
                    {
                        text.AppendLine(d.Key + " = " + _orphans[d]);
                    }
                    text.AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        internal void OnSettingChanged(ConfigEntryBase entry)
        {
            if (SaveOnConfigSet && !_reloading)
            {
                Save();
            }
            SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
        }

        private void Read()
        {
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.StartsWith("#"))
                {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq <= 0)
                {
                    continue;
                }
                var definition = new ConfigDefinition(section, line.Substring(0, eq).Trim());
                string value = line.Substring(eq + 1).Trim();
                if (_entries.TryGetValue(definition, out ConfigEntryBase entry))
                {
                    if (ConfigEntryBase.TryParse(value, entry.SettingType, out object read))
                    {
                        entry.BoxedValue = read;
                    }
                }
                else
                {
                    _orphans[definition] = value;
                }
            }
        }
    }
}
