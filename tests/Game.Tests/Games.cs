using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Game.Scripts.Data;
using Assets.Utilities.Data;
using Assets.Utilities.Types.Encoded;
using Host;

namespace Game.Tests
{
    /// <summary>Starts the game through the host's scene, as the program does.</summary>
    internal static class Games
    {
        /// <summary>A folder beside the process's data folder (GAME_DATA_DIR), which the host empties to copy a game's folder in.</summary>
        public static string NewDataFolder() => TestData.Folder + "-" + Guid.NewGuid().ToString("N");

        /// <summary>A new player: the game on a fresh data folder.</summary>
        public static GameHost Fresh() => GameHost.Start(NewDataFolder());

        /// <summary>
        /// A player who has finished the puzzles (as the game saves them: with yellow combined) and been through the
        /// tutorials, with the puzzle last played: the data folder to start the game on.
        /// </summary>
        public static string WithProgress(IEnumerable<long> finished, int usedHints = 0, long lastPlayed = 0)
        {
            var folder = NewDataFolder();
            using (GameHost.Start(folder))
            {
                var puzzles = finished.Select(id => DataPacker.Pack(new List<byte[]> { EncodedLong.ToByteArray(new EncodedLong(id)), new byte[] { 1 } })).ToList();
                UserData.PackedProgress = DataPacker.Pack(new List<byte[]>
                {
                    new byte[] { 1 }, DataPacker.Pack(puzzles), EncodedInt.ToByteArray(new EncodedInt(usedHints)), EncodedBool.ToByteArray(new EncodedBool(false)),
                });
                UserData.UndoExplained = true;
                UserData.MapControlsExplained = true;
                UserData.LastPlayedPuzzle = lastPlayed;
            }
            return folder;
        }

        /// <summary>The ids of the host's puzzles numbered from..to on the map.</summary>
        public static long[] Puzzles(int from, int to) => File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Puzzles", "map.txt"))
            .Select(line => line.Split(' ')).Where(words => words[0] == "node" && int.Parse(words[3]) >= from && int.Parse(words[3]) <= to)
            .Select(words => long.Parse(words[1])).ToArray();

        /// <summary>The hint moves of the host's puzzle numbered so on the map.</summary>
        public static string[] Hints(int order)
        {
            var id = Puzzles(order, order)[0];
            var file = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Puzzles"), "*.txt").Select(File.ReadAllLines).First(lines => lines.Contains("id " + id));
            return file.First(line => line.StartsWith("hints ")).Split(' ').Skip(1).ToArray();
        }

        /// <summary>Sends each command in turn and returns the last screen.</summary>
        public static string Play(this GameHost game, params string[] commands)
        {
            var screen = game.Screen();
            foreach (var command in commands)
            {
                screen = game.Send(command);
            }
            return screen;
        }
    }
}
