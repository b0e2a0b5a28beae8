/*
 * Keeps the program's settings as one Settings object, which Load fills from a JSON file in the
 * user's application data folder and Save writes back. Properties without an initializer start at
 * their type's default, so a fresh Settings has a null snapshots location and zero repeat mode,
 * clock corner and picture values.
 */
using System;
using System.IO;
using System.Text.Json;

namespace belreren.Classes
{
    public class Settings
    {
        public int LogoSize { get; set; } = 48;
        public string SnapshotsLocation { get; set; }
        /// <summary>
        /// Defaults to a Recordings folder under the user's Videos folder; StartRecording in
        /// LocalPlayer creates it on first use.
        /// </summary>
        public string RecordingsLocation { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos), "Recordings");
        /// <summary>
        /// LocalPlayer casts this int to RepeatEnum, so 0, 1 and 2 stand for Off, One and All.
        /// </summary>
        public int RepeatMode { get; set; }
        /// <summary>
        /// LocalPlayer uses this as an index into the digital clock's menu items and ignores values
        /// outside 0 to 3.
        /// </summary>
        public int DigitalClockAlignment { get; set; }
        public double Contrast { get; set; }
        public double Brightness { get; set; }
        public double Saturation { get; set; }
        public double Hue { get; set; }
        public int SubtitleDuration { get; set; } = 3000;
        public string Mac { get; set; } = "00:1A:79:00:00:01";
        public string PortalUrl { get; set; } = "http://127.0.0.1:8787/portal";
        public string UpdateUrl { get; set; } = "http://127.0.0.1:8787/update";
        public string SubtitlesUrl { get; set; } = "http://127.0.0.1:8787/subs";
    }

    /// <summary>The settings, kept as JSON in the user's application data folder.</summary>
    public class ConfigManager
    {
        public static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "belreren");

        public string FilePath { get; set; } = Path.Combine(Folder, "settings.json");

        public Settings Instance { get; private set; } = new Settings();

        /// <summary>Reads the file; a missing file gives the defaults.</summary>
        public void Load()
        {
            // Instance is replaced outright, so a Settings reference taken before Load keeps the
            // old values.
            Instance = File.Exists(FilePath) ? JsonSerializer.Deserialize<Settings>(File.ReadAllText(FilePath)) : new Settings();
        }

        public void Save()
        {
            // WriteAllText does not create folders, so the folder is made first.
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Instance));
        }
    }
}
