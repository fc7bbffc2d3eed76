using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The engine stand-in keeps its state in statics: one game at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    internal static class TestData
    {
        /// <summary>
        /// The game's data folder (GAME_DATA_DIR) for this test run: a fresh temporary folder, whose path holds the
        /// numbers of the save files' names (000, 001, 003), as a player's folder may.
        /// </summary>
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "game-tests-000-001-003-" + Guid.NewGuid().ToString("N"));

        [ModuleInitializer]
        internal static void Init()
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Folder);
        }
    }
}
