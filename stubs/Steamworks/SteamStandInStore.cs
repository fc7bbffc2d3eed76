// Stand-in only (Steamworks stand-in): the state of the pretend running Steam client, kept as plain files in
// STEAM_STANDIN_DIR (default: GAME_DATA_DIR/steam, else a folder in the temp folder).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Steamworks
{
    internal static class SteamStandInStore
    {
        internal const ulong DefaultSteamId = 76561198000000001UL;

        internal static readonly Dictionary<string, float> Stats = new Dictionary<string, float>();
        internal static readonly HashSet<string> Achievements = new HashSet<string>();

        internal static bool Initialized { get; private set; }
        internal static string Folder { get; private set; }
        internal static string CloudFolder => Path.Combine(Folder, "cloud");
        internal static ulong SteamId { get; private set; }
        internal static string Language { get; private set; }

        /// <summary>Loads the user, language, stats and achievements from the folder (read when Steam starts).</summary>
        internal static void Open()
        {
            var dir = Environment.GetEnvironmentVariable("STEAM_STANDIN_DIR");
            if (string.IsNullOrEmpty(dir))
            {
                var gameDir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                dir = string.IsNullOrEmpty(gameDir)
                    ? Path.Combine(Path.GetTempPath(), "steam-standin")
                    : Path.Combine(gameDir, "steam");
            }

            Folder = dir;
            Directory.CreateDirectory(CloudFolder);

            var userFile = Path.Combine(Folder, "user.txt");
            if (!File.Exists(userFile) || !ulong.TryParse(File.ReadAllText(userFile).Trim(), out var id))
            {
                id = DefaultSteamId;
                File.WriteAllText(userFile, id.ToString(CultureInfo.InvariantCulture));
            }

            SteamId = id;
            var languageFile = Path.Combine(Folder, "language.txt");
            Language = File.Exists(languageFile) ? File.ReadAllText(languageFile).Trim() : "english";

            Stats.Clear();
            foreach (var line in ReadLines("stats.txt"))
            {
                var parts = line.Split('=');
                if (parts.Length == 2 && float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                {
                    Stats[parts[0].Trim()] = value;
                }
            }

            Achievements.Clear();
            Achievements.UnionWith(ReadLines("achievements.txt"));
            Initialized = true;
        }

        internal static void Close()
        {
            Initialized = false;
        }

        /// <summary>Writes the stats ("name=value" lines) and the unlocked achievements (one name a line).</summary>
        internal static void Save()
        {
            var stats = new List<string>();
            foreach (var pair in Stats)
            {
                stats.Add(pair.Key + "=" + pair.Value.ToString("R", CultureInfo.InvariantCulture));
            }

            File.WriteAllLines(Path.Combine(Folder, "stats.txt"), stats);
            File.WriteAllLines(Path.Combine(Folder, "achievements.txt"), Achievements);
        }

        private static IEnumerable<string> ReadLines(string fileName)
        {
            var path = Path.Combine(Folder, fileName);
            if (!File.Exists(path))
            {
                yield break;
            }

            foreach (var line in File.ReadAllLines(path))
            {
                if (line.Trim().Length > 0)
                {
                    yield return line.Trim();
                }
            }
        }
    }
}
