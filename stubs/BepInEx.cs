// Stand-in for the BepInEx 6 IL2CPP loader, which can't be had here: only what the plugin,
// the example and the tests use.
using System.Globalization;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { }
    }

    public static class Paths
    {
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public class PluginInfo { }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }

    public class ConfigFile
    {
        readonly string path;
        readonly SortedDictionary<string, string> sections = new();

        public ConfigFile(string configPath, bool saveOnInit) { path = configPath; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T> { Value = Read(section, key, defaultValue) };
            var text = entry.Value is bool ? entry.Value.ToString().ToLowerInvariant() : Convert.ToString(entry.Value, CultureInfo.InvariantCulture);
            sections.TryGetValue(section, out var entries);
            sections[section] = entries + $"## {description}\n{key} = {text}\n\n";
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, string.Concat(sections.Select(s => $"[{s.Key}]\n\n{s.Value}")));
            return entry;
        }

        // The value of key under [section] in the file, or the default where it is missing or doesn't parse.
        T Read<T>(string section, string key, T defaultValue)
        {
            if (!File.Exists(path)) return defaultValue;
            string current = null;
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                if (line.StartsWith("[") && line.EndsWith("]")) current = line[1..^1];
                var pair = line.Split('=', 2);
                if (current == section && pair.Length == 2 && pair[0].Trim() == key)
                    try { return (T)Convert.ChangeType(pair[1].Trim(), typeof(T), CultureInfo.InvariantCulture); }
                    catch (FormatException) { }
            }
            return defaultValue;
        }
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        public abstract void Load();
    }

    public class IL2CPPChainloader
    {
        public static IL2CPPChainloader Instance { get; } = new();

        // GUID to plugin info of every plugin the loader has loaded.
        public Dictionary<string, PluginInfo> Plugins { get; } = new();
    }
}

// Namespaces the plugin names in its using lines; it uses nothing in them.
namespace BepInEx.Bootstrap { internal class Placeholder { } }
namespace BepInEx.Logging { internal class Placeholder { } }
namespace BepInEx.Unity.IL2CPP.Utils { internal class Placeholder { } }
