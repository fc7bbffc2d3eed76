using System.IO;
using System.Linq;
using Assets.Game.Scripts.Audio;
using Assets.Game.Scripts.GameLogic;
using Assets.Game.Scripts.Visual;
using Assets.Game.Scripts.Visual.Animation;
using Assets.Game.Scripts.Visual.Effects;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class MapAndProgressTests
    {
        private static System.Action _afterSceneLoad;

        /// <summary>Runs once the host has built the scene, before its first frame (a scene's serialized values as Unity loads them).</summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void AfterSceneLoad() => _afterSceneLoad?.Invoke();

        /// <summary>A puzzles folder with the map and as many one-move puzzles (ids 1..count).</summary>
        private static string Puzzles(string map, int count)
        {
            var puzzles = Path.Combine(Games.NewDataFolder(), "puzzles");
            Directory.CreateDirectory(puzzles);
            File.WriteAllText(Path.Combine(puzzles, "map.txt"), map);
            foreach (var id in Enumerable.Range(1, count))
            {
                File.WriteAllText(Path.Combine(puzzles, $"{id}.txt"), $"id {id}\nname P{id}\ngrid\n#####\n#y.y#\n#####\n");
            }
            return puzzles;
        }

        [Fact]
        public void ADirectionMovesEveryTileOneCellAndAWallStopsIt()
        {
            using var game = Games.Fresh();

            var screen = game.Play("left");

            Assert.Contains("#y.y.#", screen);
            Assert.Contains("moves 1 | snapshots 1", screen);
        }

        [Fact]
        public void APuzzleChosenOnTheMapIsSolvedAndKeptAfterARestart()
        {
            var folder = Games.NewDataFolder();
            using (var game = GameHost.Start(folder))
            {
                var map = game.Play("left", "left");
                Assert.Contains("stars 1 of 73", map);
                Assert.Contains(">  1 First Steps          finished", map);
                Assert.Contains("   2 Two Colours          ready", map);

                var puzzle = game.Play("right", "confirm");
                Assert.Contains("PUZZLE 2 \"Two Colours\"", puzzle);
                Assert.Contains("scheme Gameplay", puzzle);
                Assert.Contains("buttons: Undo Restart Hints BackToMap", puzzle);

                map = game.Play("left", "down", "left", "up", "up", "left");
                Assert.Contains("stars 2 of 73", map);
                Assert.Contains(">  2 Two Colours          finished", map);
                Assert.Contains("   3 Sticky Block         ready", map);
                Assert.Contains("   4 Cherry               ready", map);
                Assert.DoesNotContain(" 5 Around The Wall", map);
            }
            using (var game = GameHost.Start(folder))
            {
                var map = game.Screen();
                Assert.Contains("stars 2 of 73", map);
                Assert.Contains("   1 First Steps          finished", map);
                Assert.Contains(">  2 Two Colours          finished", map);
                Assert.Contains("   4 Cherry               ready", map);
            }
        }

        [Fact]
        public void ADependencyLockedSpotOpensOnlyOnceItsDependencyIsSolvedAndTheFinalPuzzlePlaysTheCredits()
        {
            var puzzles = Puzzles("start 1\nfinal 5\nnode 1 order 1 at 0,0 next 2\nnode 2 order 2 at 2,0 required 1 next 3 4\n" +
                "node 3 order 3 at 2,2 required 2\nnode 4 order 4 at 4,0 required 2 dependency 3 next 5\nnode 5 order 5 at 6,0 required 4\n", 5);
            using var game = GameHost.Start(Games.NewDataFolder(), puzzles);

            var map = game.Play("left", "right", "confirm", "left", "click 4");
            Assert.Contains("   3 P3                   ready", map);
            Assert.Contains("   4 P4                   locked", map);
            Assert.DoesNotContain(" 5 P5", map);

            map = game.Play("click 3", "left");
            Assert.Contains("   4 P4                   ready", map);

            map = game.Play("click 4", "left", "click 5");
            Assert.Contains("PUZZLE 5", map);
            var credits = Object.FindObjectOfType<Credits>().transform.GetChild(0);
            Assert.Equal(0f, credits.localPosition.y);

            map = game.Play("left");
            Assert.Contains("stars 5 of 5", map);
            Assert.Contains(">  5 P5                   finished", map);
            Assert.Equal(6f, credits.localPosition.y);
        }

        [Fact]
        public void WithoutAMapThePuzzlesArePlayedOneAfterAnotherWithTheInGameButtons()
        {
            _afterSceneLoad = () =>
            {
                var frame = Object.FindObjectOfType<GameplayFrame>();
                frame.PuzzleMap.gameObject.SetActive(false);
                Fields.Set(frame, "_puzzleMap", null);
            };
            try
            {
                using var game = Games.Fresh();

                var next = game.Play("left", "left");

                Assert.Contains("PUZZLE 2 \"Two Colours\"", next);
                Assert.Contains("buttons: Undo Restart Hints BackToMap", next);
                Assert.Contains("snapshots 0", game.Play("left", "undo"));
            }
            finally
            {
                _afterSceneLoad = null;
            }
        }

        [Fact]
        public void AfterARestartTheFinalPuzzleListedBeforeAnUnsolvedPuzzleStaysHidden()
        {
            var puzzles = Puzzles("start 1\nfinal 3\nnode 1 order 1 at 0,0 next 2\nnode 3 order 3 at 4,0 required 2\nnode 2 order 2 at 2,0 required 1 next 3\n", 3);
            var folder = Games.NewDataFolder();
            using (var game = GameHost.Start(folder, puzzles))
            {
                game.Play("left");
            }
            using (var game = GameHost.Start(folder, puzzles))
            {
                var map = game.Screen();
                Assert.Contains("   2 P2                   ready", map);
                Assert.DoesNotContain(" 3 P3", map);
            }
        }

        [Fact]
        public void ALastPlayedPuzzleThatTheMapNoLongerHasLeavesTheCursorOnTheFirstPuzzleWithItsMusic()
        {
            using var game = GameHost.Start(Games.WithProgress(Games.Puzzles(1, 2), lastPlayed: 150));

            Assert.Contains(">  1 First Steps          finished", game.Play("wait 2.5"));
            var music = Object.FindObjectOfType<MusicThemePlayer>().GetComponents<AudioSource>().Where(s => s.isPlaying && s.volume > 0f);
            Assert.Contains("Meadow map", music.Select(s => s.clip.name));
        }

        [Fact]
        public void WithTheEffectsAndTheCollectedStarGoneASolvedPuzzleStillOpensTheNextSpot()
        {
            using var game = Games.Fresh();
            Object.Destroy(Object.FindObjectOfType<EffectsCollection>().gameObject);
            Object.Destroy(Object.FindObjectOfType<CollectedStar>().gameObject);

            var map = game.Play("left", "left");

            Assert.Contains(">  1 First Steps          finished", map);
            Assert.Contains("   2 Two Colours          ready", map);
        }

        [Fact]
        public void DraggingTheMapMovesTheCameraAndItsListenersFollowWhileItDragsAndCoasts()
        {
            using var game = GameHost.Start(Games.WithProgress(Games.Puzzles(1, 1)));
            var camera = Camera.main;
            var start = camera.transform.position;
            var reported = start;
            CameraDirector.PositionUpdated += position => reported = position;

            MouseAt(new Vector3(1.5f, 1f, 0f));
            EngineLoop.SetMouseButton(0, true);
            game.Send("wait 0");
            MouseAt(new Vector3(1f, 1f, 0f));
            EngineLoop.Frame();
            var dragged = camera.transform.position;
            Assert.Equal(start.x + 0.5f, dragged.x, 3);
            Assert.Equal(dragged, reported);

            MouseAt(new Vector3(0.5f, 1f, 0f));
            EngineLoop.SetMouseButton(0, false);
            game.Send("wait 1");
            Assert.True(camera.transform.position.x > dragged.x + 1f);
            Assert.Equal(camera.transform.position, reported);
        }

        private static void MouseAt(Vector3 world)
        {
            var viewport = Camera.main.WorldToViewportPoint(world);
            EngineLoop.SetMousePosition(new Vector2(viewport.x * Camera.main.pixelWidth, viewport.y * Camera.main.pixelHeight));
        }
    }
}
