// Stand-in for BepInEx's ConfigFile: a real .cfg file ([Section], ## description, # comments, Key = Value).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Logging;

namespace BepInEx.Configuration;

public class ConfigFile : IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>
{
    internal static readonly ManualLogSource Log = new("BepInEx");

    private readonly BepInPlugin? _owner;

    public ConfigFile(string configPath, bool saveOnInit, BepInPlugin? ownerMetadata)
    {
        ConfigFilePath = Path.GetFullPath(configPath);
        _owner = ownerMetadata;
        if (File.Exists(ConfigFilePath))
        {
            Reload();
        }
        else if (saveOnInit)
        {
            Save();
        }
    }

    public string ConfigFilePath { get; }

    /// <summary>Whether every change of a value writes the file at once.</summary>
    public bool SaveOnConfigSet { get; set; } = true;

    protected Dictionary<ConfigDefinition, ConfigEntryBase> Entries { get; } = new();

    // Values read from the file that no Bind has claimed; written back by Save. Private, as in BepInEx.
    private Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new();

    public int Count => Entries.Count;

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
    {
        return Bind(section, key, defaultValue, new ConfigDescription(description));
    }

    /// <summary>The setting, created on first bind; its value comes from the file when the file has it.</summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription? configDescription = null)
    {
        // BepInEx first throws when TomlTypeConverter cannot convert T, and this stub skips that
        // check.
        var configDefinition = new ConfigDefinition(section, key);
        if (Entries.TryGetValue(configDefinition, out ConfigEntryBase? existing))
        {
            return (ConfigEntry<T>)existing;
        }

        var entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
        Entries[configDefinition] = entry;
        if (OrphanedEntries.Remove(configDefinition, out string? text))
        {
            entry.SetSerializedValue(text);
        }

        if (SaveOnConfigSet)
        {
            Save();
        }

        return entry;
    }

    /// <summary>Reads the file: values of bound settings are set, the others kept as orphans.</summary>
    private void Reload()
    {
        // Reload is private here, while BepInEx's ConfigFile.Reload is public and also raises
        // ConfigReloaded.
        OrphanedEntries.Clear();
        string section = "";
        foreach (string raw in File.ReadAllLines(ConfigFilePath))
        {
            string line = raw.Trim();
            if (line.Length == 0 || line.StartsWith('#'))
            {
                continue;
            }

            if (line.StartsWith('[') && line.EndsWith(']'))
            {
                section = line[1..^1].Trim();
                continue;
            }

            string[] parts = line.Split('=', 2);
            if (parts.Length != 2)
            {
                continue;
            }

            var definition = new ConfigDefinition(section, parts[0].Trim());
            string value = parts[1].Trim();
            if (Entries.TryGetValue(definition, out ConfigEntryBase? entry))
            {
                entry.SetSerializedValue(value);
            }
            else
            {
                OrphanedEntries[definition] = value;
            }
        }
    }

    /// <summary>Writes every setting (and every orphan) by section, each with its description.</summary>
    public void Save()
    {
        string? folder = Path.GetDirectoryName(ConfigFilePath);
        if (folder != null)
        {
            Directory.CreateDirectory(folder);
        }

        using var writer = new StreamWriter(ConfigFilePath, false);
        if (_owner != null)
        {
            writer.WriteLine($"## Settings file was created by plugin {_owner.Name} v{_owner.Version}");
            writer.WriteLine($"## Plugin GUID: {_owner.GUID}");
            writer.WriteLine();
        }

        var all = Entries.Select(e => (e.Key, Entry: (ConfigEntryBase?)e.Value, Value: e.Value.GetSerializedValue()))
            .Concat(OrphanedEntries.Select(o => (o.Key, Entry: (ConfigEntryBase?)null, o.Value)));
        foreach (var section in all.GroupBy(e => e.Key.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
        {
            writer.WriteLine($"[{section.Key}]");
            writer.WriteLine();
            foreach (var (definition, entry, value) in section)
            {
                entry?.WriteDescription(writer);
                writer.WriteLine($"{definition.Key} = {value}");
                writer.WriteLine();
            }
        }
    }

    /// <summary>
    /// Only saves here, while BepInEx's ConfigFile also raises its own SettingChanged event at this
    /// point.
    /// </summary>
    internal void OnSettingChanged()
    {
        if (SaveOnConfigSet)
        {
            Save();
        }
    }

    public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator() => Entries.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
