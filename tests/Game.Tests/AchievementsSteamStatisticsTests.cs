using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using Assets.Game.Scripts.Data;
using Assets.Game.Scripts.Visual.Effects;
using Assets.Game.Scripts.Visual.UI;
using Assets.Utilities.Data;
using Assets.Utilities.Types.Encoded;
using Host;
using StatsServerStandIn;
using Xunit;

namespace Game.Tests
{
    public class AchievementsSteamStatisticsTests
    {
        // Puzzle 1 solved lands on the map with the cursor on puzzle 1; then puzzles 2, 3, 5, 4, 6, 7 and 8 of the Meadow area, each
        // reached with the arrow keys from the one before.
        private static readonly string[] SolveMeadow =
        {
            "left", "left", "right", "confirm", "left", "down", "left", "up", "up", "left", "up", "confirm", "left", "left", "left", "left",
            "right", "confirm", "up", "up", "right", "left", "down", "down", "confirm", "right", "right", "right",
            "right", "confirm", "up", "right", "right", "right", "right", "confirm", "left", "left", "left", "up",
            "right", "confirm", "up", "down", "down", "right",
        };

        private static readonly int StatisticsPort = FreePort();

        /// <summary>Notes that the achievement notification's badge was shown (it hides again before the map is idle).</summary>
        private class Shown : UnityEngine.MonoBehaviour
        {
            public bool Seen;

            private void OnEnable() => Seen = true;
        }

        /// <summary>The game reads STATISTICS_URL once a process: set before the first game starts.</summary>
        [ModuleInitializer]
        internal static void PointStatisticsAtTheStandIn() =>
            Environment.SetEnvironmentVariable("STATISTICS_URL", $"http://127.0.0.1:{StatisticsPort}/");

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string Steam(string file) => Path.Combine(Environment.GetEnvironmentVariable("GAME_DATA_DIR"), "steam", file);

        /// <summary>Runs the game until the condition holds: the upload runs on its own thread, so real time passes too.</summary>
        private static bool WaitFor(GameHost game, Func<bool> condition)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (!condition() && watch.Elapsed.TotalSeconds < 20)
            {
                game.Send("wait 0.25");
                System.Threading.Thread.Sleep(20);
            }
            return condition();
        }

        [Fact]
        public void SolvingAnAreaUnlocksItsAchievementShowsItAndPushesItToSteam()
        {
            using var game = Games.Fresh();

            var notification = UnityEngine.Object.FindObjectOfType<AchievementUnlockedNotification>().transform.GetChild(0).gameObject.AddComponent<Shown>();

            game.Play(SolveMeadow);

            Assert.True(notification.Seen);
            Assert.Contains("ACH_0", File.ReadAllLines(Steam("achievements.txt")));
            Assert.Contains("STAT_0=1", File.ReadAllLines(Steam("stats.txt")));
            Assert.True(File.Exists(Steam("cloud/003.data")));
            Assert.Contains("achievements 1: Area0Finished", game.Play("click MenuButton"));
        }

        /// <summary>Chooses the puzzle by its number on the map and plays its hint moves.</summary>
        private static string Solve(GameHost game, int order) => game.Play(new[] { "click " + order }.Concat(Games.Hints(order)).ToArray());

        [Fact]
        public void TheAchievementBadgeShowsItsSparkles()
        {
            using var game = Games.Fresh();
            var badge = UnityEngine.Object.FindObjectOfType<AchievementUnlockedNotification>().transform.GetChild(0).gameObject;
            var sparkles = badge.GetComponentInChildren<SparkleParticles>(true);

            badge.SetActive(true);
            game.Send("wait 0.6");

            Assert.NotEmpty(sparkles.GetComponentsInChildren<UnityEngine.SpriteRenderer>());
        }

        [Fact]
        public void The65thFinishedPuzzleFinishesTheGameAndWithoutAHintUsedThatIsAnAchievementToo()
        {
            using var game = GameHost.Start(Games.WithProgress(Games.Puzzles(1, 64)));
            Assert.Contains(" 65 Final                ready", game.Screen());

            Solve(game, 65);

            var screen = game.Play("menu");
            Assert.Contains("GameFinished", screen);
            Assert.Contains("FinishedGameWithoutUsingHints", screen);
        }

        [Fact]
        public void SolvingTheFinalOpensTheBonusPuzzlesInTheBonusColourAndSolvingThemAllIsAnAchievement()
        {
            using var game = GameHost.Start(Games.WithProgress(Games.Puzzles(1, 64), usedHints: 1));
            Assert.DoesNotContain(" 66 ", game.Screen());

            var map = Solve(game, 65);
            foreach (var order in Enumerable.Range(66, 8))
            {
                Assert.Matches($"  {order} .* ready bonus\n", map);
            }
            var menu = game.Play("menu");
            Assert.Contains("GameFinished", menu);
            Assert.DoesNotContain("FinishedGameWithoutUsingHints", menu);
            Assert.DoesNotContain("BonusPuzzlesSolved", menu);
            game.Play("click Back");

            foreach (var order in Enumerable.Range(66, 8))
            {
                Assert.Contains($" {order} ", Solve(game, order).Split('\n').Single(line => line.EndsWith(" finished") && line.Contains($" {order} ")));
            }
            Assert.Contains("MAP  stars 73 of 73", game.Screen());
            Assert.Contains("BonusPuzzlesSolved", game.Play("menu"));
        }

        [Fact]
        public void SolvingAFinishedPuzzleAgainWithOtherColoursCombinedIsAnAchievement()
        {
            using var game = GameHost.Start(Games.WithProgress(Games.Puzzles(1, 15)));

            Solve(game, 16);
            Assert.DoesNotContain("PuzzleFinishedSecondTimeWithDifferentColor", game.Play("menu", "click Back"));
            // the hint moves combine the yellows; the other way round combines the blues
            Assert.Contains(" 16 Two Ways             finished", game.Play("click 16", "left", "left", "left"));

            Assert.Contains("PuzzleFinishedSecondTimeWithDifferentColor", game.Play("menu"));
        }

        [Fact]
        public void APuzzleSessionIsUploadedAndLeftStatisticsAreSentAgainButHintFilesStay()
        {
            var folder = Games.NewDataFolder();
            Directory.CreateDirectory(Path.Combine(folder, "Data", "002"));
            File.WriteAllText(Path.Combine(folder, "Data", "002", "left.sts"), "left");
            File.WriteAllBytes(Path.Combine(folder, "Data", "002", "1k.h"), EncodedBool.ToByteArray(new EncodedBool(true)));
            var server = new StatsServer();
            server.Start(StatisticsPort, Games.NewDataFolder());
            try
            {
                using var game = GameHost.Start(folder);
                Assert.True(WaitFor(game, () => server.ReceivedCount == 1));

                game.Play("left", "left");

                // The background loop may send the session file again while its own upload is on the way (the game does so).
                Assert.True(WaitFor(game, () => server.ReceivedCount >= 2 && !Directory.GetFiles(StaticData.SessionStatisticsDirectory, "*.sts").Any()));
                Assert.True(File.Exists(Path.Combine(StaticData.SessionStatisticsDirectory, "1k.h")));
                var uploads = Directory.GetFiles(server.Folder).Select(File.ReadAllText).ToArray();
                Assert.Contains(uploads, u => u.Contains("d: left\n"));
                var session = DataPacker.Unpack(BaseNumEncoding.FastDecoding(uploads.First(u => !u.Contains("d: left\n")).Split("d: ")[1].Trim()));
                Assert.Equal("76561198000000001", Encoding.ASCII.GetString(session[1]));
                var stats = DataPacker.Unpack(session[2]);
                Assert.Equal(101L, EncodedLong.FromByteArray(stats[2]).Value);
                Assert.Equal(2, EncodedInt.FromByteArray(stats[5]).Value);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void TheSteamUserSwitchTakesTheCloudsNewerProgress()
        {
            var folder = Games.NewDataFolder();
            string progressFile;
            byte[] olderProgress;
            using (var game = GameHost.Start(folder))
            {
                game.Play("left", "left");
                progressFile = Path.GetFileName(Directory.GetFiles(StaticData.DirectoryPath, "*_000.data").Single());
                olderProgress = File.ReadAllBytes(Path.Combine(StaticData.DirectoryPath, progressFile));
                game.Play("right", "confirm", "left", "down", "left", "up", "up", "left");
            }
            // This machine's progress is older: the newer copy in the Steam cloud came from another machine.
            File.WriteAllBytes(Path.Combine(folder, "Data", progressFile), olderProgress);

            using var again = GameHost.Start(folder);

            Assert.Contains("2 Two Colours          finished", again.Screen());
        }
    }
}
