// Stand-in for the BepInEx plugin loader: the plugin attributes, the plugin base class and its
// config file.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    /// <summary>
    /// Name and Version are dropped here; BepInEx's attribute keeps them beside the GUID.
    /// </summary>
    public class BepInPlugin : Attribute
    {
        public readonly string GUID;

        public BepInPlugin(string GUID, string Name, string Version) => this.GUID = GUID;
    }

    public class BepInDependency : Attribute
    {
        /// <summary>
        /// The GUID is dropped and no load order follows from it, unlike BepInEx.
        /// </summary>
        public BepInDependency(string DependencyGUID) { }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        // The file BepInEx/config/<GUID>.cfg under the game's folder, the working directory.
        protected ConfigFile Config { get; }

        protected BaseUnityPlugin() =>
            Config = new ConfigFile(Path.Combine("BepInEx", "config", GetType().GetCustomAttribute<BepInPlugin>().GUID + ".cfg"));
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string path;

        internal ConfigFile(string path)
        {
            this.path = path;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
        }

        // Reads the value under "[Section]" as "Key = value"; a missing setting is written into
        // the file with its description and default.
        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription)
        {
            string section = null;
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string text = line.Trim();
                string[] pair = text.Split(new[] { '=' }, 2);
                if (text.StartsWith("[") && text.EndsWith("]"))
                    section = text.Substring(1, text.Length - 2);
                else if (section == configDefinition.Section && pair.Length == 2 && pair[0].Trim() == configDefinition.Key)
                    return new ConfigEntry<T>((T)Convert.ChangeType(pair[1].Trim(), typeof(T)));
            }
            File.AppendAllText(path, $"[{configDefinition.Section}]\n## {configDescription.Description}\n# Default value: {defaultValue}\n{configDefinition.Key} = {defaultValue}\n\n");
            return new ConfigEntry<T>(defaultValue);
        }
    }

    public class ConfigEntry<T>
    {
        internal ConfigEntry(T value) => Value = value;

        /// <summary>
        /// Value has no setter here; BepInEx's ConfigEntry lets it be set and saves the change.
        /// </summary>
        public T Value { get; }
    }

    public class ConfigDefinition
    {
        public readonly string Section, Key;

        public ConfigDefinition(string section, string key) => (Section, Key) = (section, key);
    }

    public class ConfigDescription
    {
        public readonly string Description;

        public ConfigDescription(string description) => Description = description;
    }
}
