/*
 * Tests undo, restart, reload and back to map inside puzzle 2, which InPuzzleTwo reaches from a
 * fresh game. They compare screen text (the counters, undo stack cards and grid rows cut out by
 * Grid) with the player's combination count and private flags. Other tests shorten scene blends or
 * destroy the snapshots renderer and check that play goes on.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Game.Scripts.Audio;
using Assets.Game.Scripts.Data;
using Assets.Game.Scripts.GameLogic;
using Assets.Game.Scripts.PuzzleSystem;
using Assets.Game.Scripts.Visual.Effects;
using Assets.Game.Scripts.Visual.UI;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class UndoRestartTests
    {
        /// <summary>
        /// Puzzle 2's three grid rows as Grid cuts them out before any move.
        /// </summary>
        private const string TwoColoursAtStart = "#y.#b#\n#....#\n#b..y#";

        /// <summary>A new player solves puzzle 1 and opens puzzle 2 from the map.</summary>
        private static GameHost InPuzzleTwo()
        {
            var game = Games.Fresh();
            Assert.Contains("PUZZLE 2 \"Two Colours\"", game.Play("left", "left", "right", "confirm"));
            return game;
        }

        private static byte Flags(Player player) =>
            (byte)Fields.Get(player, "_combinedColorsFlag");

        /// <summary>
        /// Trims trailing spaces, skips the first two screen lines and keeps the next three: the
        /// rows that TwoColoursAtStart and other grids are compared against.
        /// </summary>
        private static string Grid(string screen) => string.Join("\n", screen.Split('\n').Select(l => l.TrimEnd()).Skip(2).Take(3));

        /// <summary>
        /// After four moves the fifth, up, makes a combination. Down and one undo leave
        /// CombinationsCount at 1 and the private flag byte unchanged. A second undo brings back
        /// the grid from before up, with 4 snapshots and 4 cards. Clicking the snapshots display
        /// undoes one more.
        /// </summary>
        [Fact]
        public void UndoTakesBackTheMoveTheCombinationAndItsCardAndClickingTheStackUndoesToo()
        {
            using var game = InPuzzleTwo();
            var before = game.Play("left", "down", "left", "up");
            Assert.Contains("undo stack: 4 cards", before);

            Assert.Contains("#b.b.#", game.Send("up"));
            var player = GameplayFrame.Instance.Player;
            var flags = Flags(player);
            game.Play("down", "undo");
            Assert.Equal(1, player.CombinationsCount);
            Assert.Equal(flags, Flags(player));

            var undone = game.Send("undo");
            Assert.Equal(Grid(before), Grid(undone));
            Assert.Contains("snapshots 4", undone);
            Assert.Contains("undo stack: 4 cards", undone);
            Assert.Equal(0, player.CombinationsCount);

            var clicked = game.Send("click SnapshotsDisplay");
            Assert.Contains("snapshots 3", clicked);
            Assert.Contains("undo stack: 3 cards", clicked);
        }

        [Fact]
        public void HoldingUndoKeepsUndoingUntilReleasedOrNothingIsLeft()
        {
            using var game = InPuzzleTwo();
            game.Play("left", "down", "left", "up", "right");

            // After five moves, a 1 second hold undoes two of them and leaves 3. The 2 second wait
            // after release undoes none.
            Assert.Contains("snapshots 3", game.Play("hold undo 1", "wait 2"));
            var screen = game.Send("hold undo 3");
            Assert.Contains("snapshots 0", screen);
            Assert.Equal(TwoColoursAtStart, Grid(screen));
        }

        [Fact]
        public void WithNoTutorialsAssignedHoldingUndoStillUndoesEveryMove()
        {
            using var game = InPuzzleTwo();
            // The controller's _tutorials field is cleared, which shows that held undo does not
            // depend on it.
            Fields.Set(Object.FindObjectOfType<GlobalController>(), "_tutorials", null);
            game.Play("left", "down", "left");

            Assert.Contains("snapshots 0", game.Send("hold undo 3"));
        }

        [Fact]
        public void RestartReloadsThePuzzleAsItStartedWithTheSnapshotsCleared()
        {
            using var game = InPuzzleTwo();
            game.Play("left", "down");

            // Restart rebuilds the start grid and resets moves, snapshots and undo cards to 0. The
            // next move counts as snapshot 1.
            var screen = game.Send("restart");

            Assert.Contains("PUZZLE 2 \"Two Colours\"", screen);
            Assert.Equal(TwoColoursAtStart, Grid(screen));
            Assert.Contains("moves 0 | snapshots 0 | scheme Gameplay", screen);
            Assert.Contains("undo stack: 0 cards", screen);
            Assert.Contains("snapshots 1", game.Send("left"));
        }

        [Fact]
        public void APuzzleReloadedAgainWhileItIsStillLoadingIsInTheSceneOnce()
        {
            using var game = InPuzzleTwo();
            var manager = GameplayFrame.Instance.PuzzleManager;

            // The second Reload comes one frame after the first, while that load is still under
            // way.
            manager.Reload(null);
            EngineLoop.Frame();
            manager.Reload(null);

            Assert.Contains("PUZZLE 2 \"Two Colours\"", game.Play("wait 1"));
            Assert.Single(Object.FindObjectsOfType<Puzzle>());
        }

        [Fact]
        public void BackToMapUnloadsThePuzzleAndShowsTheMapWithTheCursorOnItAndTheMapTheme()
        {
            using var game = InPuzzleTwo();
            game.Play("left");

            var screen = game.Play("back", "wait 3");

            Assert.Contains(">  2 Two Colours", screen);
            Assert.Empty(Object.FindObjectsOfType<Puzzle>());
            // Only sources that are playing at a volume above zero count. This leaves out any
            // theme that has gone silent after the 3 second wait.
            var music = Object.FindObjectOfType<MusicThemePlayer>().GetComponents<AudioSource>().Where(s => s.isPlaying && s.volume > 0f);
            Assert.Contains("Meadow map", music.Select(s => s.clip.name));
        }

        [Fact]
        public void RestartWithQuickBlendsBringsBackTheButtonsThatWereStillSlidingOut()
        {
            using var game = InPuzzleTwo();
            // Passing true includes inactive blends, so every blend gets the 0.1 second duration.
            foreach (var blend in Object.FindObjectsOfType<SceneBlend>(true))
            {
                Fields.Set(blend, "_duration", 0.1f);
            }

            // Restart comes straight after a move. After one second all four puzzle buttons must
            // be listed again.
            Assert.Contains("buttons: Undo Restart Hints BackToMap", game.Play("left", "restart", "wait 1"));
        }

        [Fact]
        public void WithARendererThatHasNoSnapshotTemplateMovesAndUndoGoOnAndItsEndRaisesNothing()
        {
            using var game = InPuzzleTwo();
            var exceptions = new List<string>();
            // Only messages of type Exception are collected. An empty list at the end means that
            // none was logged.
            Application.logMessageReceived += (message, stack, type) => exceptions.AddRange(type == LogType.Exception ? new[] { message } : new string[0]);
            Object.Destroy(Object.FindObjectOfType<SnapshotsRenderer>().gameObject);
            game.Play("wait 0.1");
            // After the destroy and a frame, Instance is read again. The later moves and undo use
            // this renderer, and it is destroyed last.
            var renderer = SnapshotsRenderer.Instance;

            Assert.Contains("moves 1 | snapshots 1", game.Play("wait 0.1", "left"));
            Assert.Contains("snapshots 0", game.Play("undo"));
            Object.Destroy(renderer.gameObject);
            game.Play("wait 0.1");
            Assert.Empty(exceptions);
        }
    }
}
