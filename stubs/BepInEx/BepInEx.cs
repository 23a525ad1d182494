// Stand-in for BepInEx: the plug-in base class with its logger and config, the plug-in attribute,
// config entries holding real values, and a log source writing to the console.
using System;
using System.Collections.Generic;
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
        public string Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info != null ? info.Name : GetType().Name);
            Config = new ConfigFile();
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<string, object> entries = new Dictionary<string, object>();

        /// <summary>
        /// Entries live only in this dictionary here; BepInEx's ConfigFile also loads and saves
        /// them in a .cfg file, so values edited there are never read.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description = null)
        {
            string id = section + "." + key;
            if (entries.TryGetValue(id, out object known)) return (ConfigEntry<T>)known;
            var entry = new ConfigEntry<T>(defaultValue, description);
            entries[id] = entry;
            return entry;
        }
    }

    public class ConfigEntry<T>
    {
        public T Value { get; set; }
        public string Description { get; }

        internal ConfigEntry(T defaultValue, string description)
        {
            Value = defaultValue;
            Description = description;
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }
        // Every line written, for hosts that show or check the log.
        public static event Action<string> LogWritten;

        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public void LogInfo(object data) { Log("Info", data); }
        public void LogWarning(object data) { Log("Warning", data); }

        private void Log(string level, object data)
        {
            // Lines go straight to the console and to LogWritten here, an event BepInEx's
            // ManualLogSource does not have; the real one hands log events to BepInEx's listeners.
            string line = "[" + level.PadRight(7) + ":" + SourceName + "] " + data;
            Console.WriteLine(line);
            LogWritten?.Invoke(line);
        }
    }
}
