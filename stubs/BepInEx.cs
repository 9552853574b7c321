// Stand-in for the BepInEx mod loader: the plug-in attributes, BaseUnityPlugin with the Logger
// and Config that the loader hands a plug-in, the console log source and the config file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// The Version argument is dropped in this stub, while BepInEx parses it into a Version
        /// property.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }
        public string GUID { get; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1 }
        public BepInDependency(string DependencyGUID, DependencyFlags Flags) { }
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string name;
        public ManualLogSource(string name) => this.name = name;
        /// <summary>
        /// Writes straight to the console in a fixed format, unlike BepInEx, which passes each
        /// entry to its registered log listeners.
        /// </summary>
        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{name,10}] {data}");
        public void LogDebug(object data) => Log("Debug", data);
        public void LogError(object data) => Log("Error", data);
        public void LogFatal(object data) => Log("Fatal", data);
        public void LogInfo(object data) => Log("Info", data);
        public void LogMessage(object data) => Log("Message", data);
        public void LogWarning(object data) => Log("Warning", data);
    }
}

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        internal string Section, Key, Description;
        internal abstract string Text { get; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        /// <summary>
        /// Setting Value here only stores it, while in BepInEx it raises SettingChanged and saves
        /// the file.
        /// </summary>
        public T Value { get; set; }
        internal override string Text => Convert.ToString(Value, CultureInfo.InvariantCulture);
    }

    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<(string, string), string> saved = new();
        private readonly List<ConfigEntryBase> entries = new();

        public ConfigFile(string path)
        {
            this.path = path;
            string section = null;
            foreach (var line in File.Exists(path) ? File.ReadAllLines(path) : [])
            {
                var text = line.Trim();
                if (text.StartsWith('[') && text.EndsWith(']')) section = text[1..^1];
                else if (!text.StartsWith('#') && text.Split('=', 2) is [var key, var value])
                    saved[(section, key.Trim())] = value.Trim();
            }
        }

        /// <summary>
        /// Binding the same section and key twice adds a second entry here, where BepInEx gives
        /// back the existing one.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T> { Section = section, Key = key, Description = description, Value = defaultValue };
            if (saved.TryGetValue((section, key), out var text))
                entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            entries.Add(entry);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllLines(path, entries.GroupBy(e => e.Section).SelectMany(g =>
                g.SelectMany(e => new[] { $"## {e.Description}", $"{e.Key} = {e.Text}", "" }).Prepend($"[{g.Key}]")));
            return entry;
        }
    }
}
