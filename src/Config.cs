/*
 * Stores the active profile, the auto-start flag and the profile list as indented JSON under the
 * local application data folder. Load returns defaults when the file is missing or unreadable, or
 * when it deserializes to null. Save creates the folder and rewrites the whole file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace ModsSync
{
    public class Config
    {
        private static readonly string ConfigPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "ModsSync", "config.json");

        public string ActiveProfile { get; set; } = "Default";
        public bool AutoStart { get; set; } = true;
        public List<string> Profiles { get; set; } = new() { "Default" };

        public static Config Load()
        {
            if (File.Exists(ConfigPath))
            {
                try
                {
                    var json = File.ReadAllText(ConfigPath);
                    return JsonSerializer.Deserialize<Config>(json) ?? new Config();
                }
                catch { }
            }
            return new Config();
        }

        public void Save()
        {
            // The folder may not exist on the first save, and WriteAllText would fail without it.
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath)!);
            var json = JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(ConfigPath, json);
        }
    }
}
