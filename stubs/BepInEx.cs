// Stand-in for BepInEx, the plug-in loader: the plug-in attributes, the base class with its logger,
// config and plug-in info, config entries with their ranges, and a log source that prints.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public BepInDependency(string DependencyGUID, DependencyFlags Flags) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        public BepInProcess(string ProcessName) { }
    }

    public class PluginInfo
    {
        public string Location { get; internal set; }
    }

    public class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        public Logging.ManualLogSource Logger { get; }
        public Configuration.ConfigFile Config { get; } = new Configuration.ConfigFile();
        /// <summary>The loader finds the plug-in in its DLL, so Location is that DLL's path.</summary>
        public PluginInfo Info { get; }

        protected BaseUnityPlugin()
        {
            Logger = new Logging.ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>()?.Name ?? GetType().Name);
            Info = new PluginInfo { Location = GetType().Assembly.Location };
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        readonly string source;
        public ManualLogSource(string sourceName) { source = sourceName; }
        void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{source,10}] {data}");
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

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }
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

    public class ConfigEntry<T>
    {
        T value;
        public string Section { get; internal set; }
        public string Key { get; internal set; }
        public ConfigDescription Description { get; internal set; }

        /// <summary>A value outside the entry's range is clamped into it, as the loader does.</summary>
        public T Value
        {
            get => value;
            set => this.value = Description?.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
        }
    }

    /// <summary>Kept in memory; the loader would write it to BepInEx/config.</summary>
    public class ConfigFile
    {
        public readonly List<object> Entries = new List<object>();

        /// <summary>
        /// A repeated section and key add a second entry here, where BepInEx returns the entry
        /// already bound. The value also always starts at the default, since nothing is read from a
        /// saved config file.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            ConfigEntry<T> entry = new ConfigEntry<T> { Section = section, Key = key, Description = configDescription };
            entry.Value = defaultValue;
            Entries.Add(entry);
            return entry;
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));
    }
}
