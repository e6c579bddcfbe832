// Stand-in for BepInEx's configuration: a .cfg file with a section, key, description, type and
// default for every bound setting; values already in the file are taken on Bind and Reload.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration
{
    /// <summary>
    /// Keeps a settings file in step with its bound entries: Bind and Reload fill values from the
    /// file, keys not yet bound wait in the orphan table, and Save writes both, grouped by section.
    /// </summary>
    public class ConfigFile
    {
        readonly Dictionary<(string, string), ConfigEntryBase> entries = new Dictionary<(string, string), ConfigEntryBase>();
        readonly Dictionary<(string, string), string> orphans = new Dictionary<(string, string), string>();
        readonly BepInPlugin owner;

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata = null)
        {
            ConfigFilePath = configPath;
            owner = ownerMetadata;
            if (File.Exists(configPath)) Reload();
            else if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (entries.TryGetValue((section, key), out var old)) return (ConfigEntry<T>)old;
            var e = new ConfigEntry<T>(this, section, key, defaultValue, description);
            entries[(section, key)] = e;
            if (orphans.Remove((section, key), out var text)) e.SetSerialized(text);
            if (SaveOnConfigSet) Save();
            return e;
        }

        /// <summary>Reads the file again into the bound settings; unknown keys are kept for later binds.</summary>
        public void Reload()
        {
            orphans.Clear();
            string section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2); continue; }
                int eq = line.IndexOf('=');
                if (line.StartsWith("#") || eq < 0) continue;
                var id = (section, line.Substring(0, eq).Trim());
                string value = line.Substring(eq + 1).Trim();
                if (entries.TryGetValue(id, out var e)) e.SetSerialized(value);
                else orphans[id] = value;
            }
        }

        public void Save()
        {
            var sb = new StringBuilder();
            if (owner != null)
                sb.Append($"## Settings file was created by plugin {owner.Name} v{owner.Version}\n## Plugin GUID: {owner.GUID}\n\n");
            var all = entries.Keys.Concat(orphans.Keys).OrderBy(k => k.Item1, StringComparer.Ordinal);
            foreach (var group in all.GroupBy(k => k.Item1))
            {
                sb.Append('[').Append(group.Key).Append("]\n\n");
                foreach (var id in group)
                {
                    if (entries.TryGetValue(id, out var e))
                        sb.Append($"## {e.Description}\n# Setting type: {e.SettingType.Name}\n# Default value: {e.Serialize(e.DefaultBoxed)}\n{id.Item2} = {e.Serialize(e.BoxedValue)}\n\n");
                    else sb.Append($"{id.Item2} = {orphans[id]}\n\n");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile file, string section, string key, string description)
        {
            ConfigFile = file; Section = section; Key = key; Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public string Section { get; }
        public string Key { get; }
        public string Description { get; }
        public abstract Type SettingType { get; }
        public abstract object BoxedValue { get; }
        internal abstract object DefaultBoxed { get; }
        internal abstract void SetSerialized(string text);

        internal string Serialize(object v)
        {
            var inv = CultureInfo.InvariantCulture;
            switch (v)
            {
                case bool b: return b ? "true" : "false";
                case float f: return f.ToString(inv);
                case Vector3 p: return string.Format(inv, "{{\"x\":{0},\"y\":{1},\"z\":{2}}}", p.x, p.y, p.z);
                default: return Convert.ToString(v, inv);
            }
        }

        internal object Parse(string s)
        {
            var inv = CultureInfo.InvariantCulture;
            if (SettingType == typeof(bool)) return bool.Parse(s);
            if (SettingType == typeof(int)) return int.Parse(s, inv);
            if (SettingType == typeof(float)) return float.Parse(s, inv);
            if (SettingType == typeof(Vector3))
            {
                var n = s.Trim('{', '}').Split(',').Select(p => float.Parse(p.Substring(p.IndexOf(':') + 1), inv)).ToArray();
                return new Vector3(n[0], n[1], n[2]);
            }
            // An enum setting fails here, so the file's text is ignored with a warning, whereas
            // BepInEx reads enum names.
            return Convert.ChangeType(s, SettingType, inv);
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, string description)
            : base(file, section, key, description)
        {
            DefaultValue = value = defaultValue;
        }

        public T DefaultValue { get; }
        public override Type SettingType => typeof(T);
        public override object BoxedValue => value;
        internal override object DefaultBoxed => DefaultValue;

        public T Value
        {
            get => value;
            set
            {
                // Unlike BepInEx, the new value is not clamped to acceptable values and no
                // SettingChanged event is raised; only the save on set is kept.
                if (Equals(this.value, value)) return;
                this.value = value;
                if (ConfigFile.SaveOnConfigSet) ConfigFile.Save();
            }
        }

        internal override void SetSerialized(string text)
        {
            try { value = (T)Parse(text); }
            catch (Exception) { System.Console.Out.WriteLine($"[Warning:  BepInEx] Config value of setting \"{Section}.{Key}\" could not be parsed and will be ignored: {text}"); }
        }
    }
}
