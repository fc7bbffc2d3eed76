using System;
using System.IO;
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
