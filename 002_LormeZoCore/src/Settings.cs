using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace LormeZo.Core
{
    /// <summary>
    /// The user's options, kept as JSON in settings.json under AppEnv.DataDir. Loaded once;
    /// a missing or unreadable file gives the defaults.
    /// </summary>
    public sealed class Settings
    {
        private static readonly object Gate = new object();
        private static Settings _current;
        private static readonly JsonSerializerOptions Json = new JsonSerializerOptions { WriteIndented = true };

        public static Settings Current
        {
            get { lock (Gate) return _current ??= Load(FilePath); }
        }

        internal static string FilePath => Path.Combine(AppEnv.DataDir, "settings.json");

        /// <summary>"" = automatic, "th" or "en".</summary>
        public string Language { get; set; } = "";
        /// <summary>"system", "light" or "dark".</summary>
        public string Theme { get; set; } = "system";
        public int TempMinAgeHours { get; set; } = 24;
        /// <summary>Empty means the user never chose: each category's default applies.</summary>
        public List<string> AutoCleanCategories { get; set; } = new List<string>();
        public bool CreateRestorePoint { get; set; } = true;
        public bool UseRecycleBin { get; set; } = true;
        public bool ScanAllProfiles { get; set; } = true;
        public bool DeepRegistryScan { get; set; } = true;
        public bool ShowSystemComponents { get; set; } = false;
        /// <summary>The licence server's address (http://host:port); empty = none, so every licence call reports it can't reach the server.</summary>
        public string LicenseServer { get; set; } = "";

        internal static Settings Load(string file)
        {
            try
            {
                if (File.Exists(file))
                {
                    var s = JsonSerializer.Deserialize<Settings>(File.ReadAllText(file), Json);
                    if (s != null)
                    {
                        s.AutoCleanCategories ??= new List<string>();
                        return s;
                    }
                }
            }
            catch (Exception ex) { AppEnv.Log("settings unreadable, using defaults: " + ex.Message); }
            return new Settings();
        }

        public void Save() => SaveTo(FilePath);

        internal void SaveTo(string file)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                // Written beside and moved over, so a crash mid-write never leaves half a file.
                var tmp = file + ".tmp";
                File.WriteAllText(tmp, JsonSerializer.Serialize(this, Json));
                File.Move(tmp, file, overwrite: true);
            }
            catch (Exception ex) { AppEnv.Log("settings not saved: " + ex.Message); }
        }
    }
}
