// Stand-in for the BepInEx loader: the plug-in attribute, its base class and its settings file.
// Config reads BepInEx/config/<GUID>.cfg under the working folder, in its [Section] / Key = Value form.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public BepInPlugin(string GUID, string Name, string Version) => this.GUID = GUID;
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }

        protected BaseUnityPlugin() =>
            Config = new ConfigFile(Path.Combine("BepInEx", "config", GetType().GetCustomAttribute<BepInPlugin>().GUID + ".cfg"));
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T> { public T Value { get; set; } }

    public class ConfigFile
    {
        private readonly string _path;
        public ConfigFile(string path) => _path = path;

        // The value that the file holds for the section and key, else the default.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T> { Value = defaultValue };
            if (!File.Exists(_path)) return entry;
            string current = null;
            foreach (var raw in File.ReadAllLines(_path))
            {
                var line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    current = line.Substring(1, line.Length - 2);
                else if (current == section && eq > 0 && line.Substring(0, eq).Trim() == key)
                    entry.Value = (T)Convert.ChangeType(line.Substring(eq + 1).Trim(), typeof(T));
            }
            return entry;
        }
    }
}
