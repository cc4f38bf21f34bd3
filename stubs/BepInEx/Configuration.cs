// Stand-in for BepInEx.Configuration: a config file of sections and "Key = Value" rows that binds
// typed entries, reads back saved values, clamps to the acceptable values, raises SettingChanged
// and writes itself when SaveOnConfigSet is on or Save is called.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public string Section { get; }
        public string Key { get; }
        /// <summary>
        /// This stub does not check the section or key, while BepInEx throws an ArgumentException
        /// for ones that hold characters such as '=', square brackets or quotes.
        /// </summary>
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public bool Equals(ConfigDefinition o) => o != null && o.Section == Section && o.Key == Key;
        public override bool Equals(object o) => Equals(o as ConfigDefinition);
        public override int GetHashCode() => (Section + "\n" + Key).GetHashCode();
        public override string ToString() => Section + "." + Key;
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }
        public AcceptableValueRange(T min, T max) { MinValue = min; MaxValue = max; }
        public override object Clamp(object value)
        {
            var v = (T)value;
            if (MinValue.CompareTo(v) > 0) return MinValue;
            if (MaxValue.CompareTo(v) < 0) return MaxValue;
            return v;
        }
    }

    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        public T[] AcceptableValues { get; }
        public AcceptableValueList(params T[] values) { AcceptableValues = values; }
        public override object Clamp(object value) => AcceptableValues.Any(a => a.Equals((T)value)) ? value : AcceptableValues[0];
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        /// <summary>
        /// The tags are dropped in this stub, while BepInEx keeps them in a Tags property.
        /// </summary>
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        { Description = description; AcceptableValues = acceptableValues; }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        protected ConfigEntryBase(ConfigFile file, ConfigDefinition def, Type type, object defaultValue, ConfigDescription desc)
        { ConfigFile = file; Definition = def; SettingType = type; DefaultValue = defaultValue; Description = desc ?? new ConfigDescription(""); }

        // A colour is written as RRGGBBAA hex, as BepInEx writes one.
        public string GetSerializedValue() => BoxedValue is UnityEngine.Color c ? string.Concat(new[] { c.r, c.g, c.b, c.a }.Select(x => ((int)Math.Round(Math.Min(1f, Math.Max(0f, x)) * 255f)).ToString("X2")))
            : BoxedValue is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : BoxedValue?.ToString() ?? "";
        public void SetSerializedValue(string s)
        {
            // In this stub a string that fails to parse leaves the old value with no message,
            // while BepInEx also keeps the old value but logs a warning.
            try
            {
                object v = SettingType.IsEnum ? Enum.Parse(SettingType, s.Trim(), true)
                    : SettingType == typeof(string) ? s
                    : SettingType == typeof(UnityEngine.Color) ? ParseColor(s.Trim().TrimStart('#'))
                    : Convert.ChangeType(s.Trim(), SettingType, CultureInfo.InvariantCulture);
                BoxedValue = v;
            }
            catch (Exception) { }
        }
        static UnityEngine.Color ParseColor(string hex)
        {
            if (hex.Length != 6 && hex.Length != 8) throw new FormatException(hex);
            float At(int i) => i < hex.Length ? int.Parse(hex.Substring(i, 2), NumberStyles.HexNumber) / 255f : 1f;
            return new UnityEngine.Color(At(0), At(2), At(4), At(6));
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T value;
        internal ConfigEntry(ConfigFile file, ConfigDefinition def, T defaultValue, ConfigDescription desc)
            : base(file, def, typeof(T), defaultValue, desc) { value = Clamp(defaultValue); }

        public event EventHandler SettingChanged;

        public T Value
        {
            get => value;
            set
            {
                value = Clamp(value);
                if (Equals(this.value, value)) return;
                this.value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                ConfigFile.OnSettingChanged(this);
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }

        T Clamp(T v) => Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(v) : v;
    }

    public sealed class SettingChangedEventArgs : EventArgs
    {
        public ConfigEntryBase ChangedSetting { get; }
        public SettingChangedEventArgs(ConfigEntryBase changed) { ChangedSetting = changed; }
    }

    public class ConfigFile
    {
        readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        readonly Dictionary<ConfigDefinition, string> orphans = new Dictionary<ConfigDefinition, string>();
        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;
        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public ConfigFile(string path, bool saveOnInit)
        {
            ConfigFilePath = path;
            if (File.Exists(path)) Reload();
            else if (saveOnInit) Save();
        }

        public ICollection<ConfigDefinition> Keys => entries.Keys;
        public ConfigEntryBase this[ConfigDefinition key] => entries[key];

        public ConfigEntry<T> Bind<T>(ConfigDefinition def, T defaultValue, ConfigDescription desc = null)
        {
            if (entries.TryGetValue(def, out var had)) return (ConfigEntry<T>)had;
            var e = new ConfigEntry<T>(this, def, defaultValue, desc);
            entries[def] = e;
            if (orphans.TryGetValue(def, out var s)) { e.SetSerializedValue(s); orphans.Remove(def); }
            if (SaveOnConfigSet) Save();
            return e;
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
            => Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));

        public void Reload()
        {
            string section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2); continue; }
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                var def = new ConfigDefinition(section, line.Substring(0, eq).Trim());
                var val = line.Substring(eq + 1).Trim();
                if (entries.TryGetValue(def, out var e)) e.SetSerializedValue(val); else orphans[def] = val;
            }
        }

        public void Save()
        {
            var dir = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            var sb = new StringBuilder();
            // Only bound entries are written here, so a row that Reload read but nothing has bound
            // yet is erased from the file. BepInEx writes such orphaned rows back, and it also
            // adds a header naming the plug-in and "Setting type" and "Default value" lines, which
            // this stub leaves out.
            foreach (var g in entries.Values.GroupBy(e => e.Definition.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                sb.Append('[').Append(g.Key).Append("]\n\n");
                foreach (var e in g)
                {
                    if (!string.IsNullOrEmpty(e.Description.Description)) sb.Append("## ").Append(e.Description.Description.Replace("\n", "\n## ")).Append('\n');
                    if (e.SettingType.IsEnum) sb.Append("# Acceptable values: ").Append(string.Join(", ", Enum.GetNames(e.SettingType))).Append('\n');
                    sb.Append(e.Definition.Key).Append(" = ").Append(e.GetSerializedValue()).Append("\n\n");
                }
            }
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }

        internal void OnSettingChanged(ConfigEntryBase e)
        {
            SettingChanged?.Invoke(this, new SettingChangedEventArgs(e));
            if (SaveOnConfigSet) Save();
        }
    }
}
