using System.IO;
using System.Linq;
using Assets.Game.Scripts.Data;
using Assets.Game.Scripts.GameLogic;
using Assets.Game.Scripts.Visual.Effects;
using Assets.Game.Scripts.Visual.Models;
using Assets.Game.Scripts.Visual.UI;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class HintsTests
    {
        private const long TwoColours = 102;

        /// <summary>Counts the times the hints unlock animation (the scroll) is shown.</summary>
        private class ScrollShown : MonoBehaviour
        {
            public static int Count;
            private void OnEnable() => Count++;
        }

        private static void WatchScroll()
        {
            ScrollShown.Count = 0;
            Object.FindObjectOfType<ScrollAnimationHandler>(true).gameObject.AddComponent<ScrollShown>();
        }

        [Fact]
        public void UnlockingHintsAndFollowingThemSolvesThePuzzle()
        {
            using var game = Games.Fresh();
            var screen = game.Play("left", "left", "right", "confirm");
            Assert.Contains("PUZZLE 2 \"Two Colours\"", screen);
            Assert.Contains("hints locked", screen);
            Assert.Contains("buttons: Undo Restart Hints BackToMap", screen);
            WatchScroll();

            screen = game.Play("hint");

            Assert.Equal(1, ScrollShown.Count);
            Assert.True(UserData.IsHintUnlocked(TwoColours).Value);
            Assert.Equal(1, GameplayFrame.Instance.Player.UsedHintsCounter);
            Assert.Contains("snapshots 0 |", screen);
            Assert.Contains("hints next LEFT", screen);
            Assert.DoesNotContain("buttons:", screen);
            foreach (var (move, next) in new[] { ("left", "DOWN"), ("down", "LEFT"), ("left", "UP"), ("up", "UP"), ("up", "LEFT") })
            {
                Assert.Contains("hints next " + next, game.Play(move));
            }
            screen = game.Play("left");
            Assert.Contains("MAP  stars 2 of 73", screen);
            Assert.Contains("2 Two Colours          finished", screen);
        }

        [Fact]
        public void AfterARestartUnlockedHintsStartAtOnceStepBackOnUndoAndBackCancelsThem()
        {
            var folder = Games.NewDataFolder();
            using (var first = GameHost.Start(folder))
            {
                first.Play("left", "left", "right", "confirm", "hint");
            }
            using var game = GameHost.Start(folder);
            Assert.Contains("hints unlocked", game.Play("confirm"));
            WatchScroll();

            Assert.Contains("hints next LEFT", game.Play("hint"));
            Assert.Equal(0, ScrollShown.Count);
            Assert.Contains("hints next DOWN", game.Play("left"));
            Assert.Contains("hints next (undo first)", game.Play("right"));
            Assert.Contains("hints next (undo first)", game.Play("up"));
            Assert.Contains("hints next (undo first)", game.Play("undo"));
            Assert.Contains("hints next DOWN", game.Play("undo"));
            Assert.Contains("hints next LEFT", game.Play("undo"));

            var screen = game.Play("back");
            Assert.Contains("PUZZLE 2", screen);
            Assert.Contains("hints unlocked", screen);
            Assert.Contains("buttons: Undo Restart Hints BackToMap", screen);
            game.Play("hint", "back", "hint", "back", "back");
            Assert.Equal(3, GameplayFrame.Instance.Player.UsedHintsCounter);
            Assert.Contains("UsedHints3Times", game.Play("menu"));
        }

        [Fact]
        public void APuzzleWithoutHintMovesHasNoHintsButtonAndTheKeyDoesNothing()
        {
            var puzzles = Path.Combine(Games.NewDataFolder(), "Puzzles");
            Directory.CreateDirectory(puzzles);
            foreach (var file in Directory.GetFiles(Path.Combine(System.AppContext.BaseDirectory, "Puzzles")))
            {
                File.WriteAllLines(Path.Combine(puzzles, Path.GetFileName(file)), File.ReadAllLines(file).Where(l => !l.StartsWith("hints") || !file.Contains("02-")));
            }
            using var game = GameHost.Start(Games.NewDataFolder(), puzzles);
            var screen = game.Play("left", "left", "right", "confirm");
            Assert.Contains("hints none", screen);
            Assert.Contains("buttons: Undo Restart BackToMap", screen);

            Assert.Equal(screen, game.Play("hint"));
            Assert.False(UserData.IsHintUnlocked(TwoColours).Value);
        }

        [Fact]
        public void APuzzleSolvedWhileTheNextKeyIsStillPointedOutLeavesTheMapFreeAndTheKeysAtTheirSize()
        {
            using var game = Games.Fresh();
            game.Play("left", "left", "right", "confirm");
            var display = Object.FindObjectOfType<HintsDisplay>(true);
            Fields.Set(display, "_pointOutDuration", 1f);

            Assert.Contains("MAP  stars 2 of 73", game.Play(new[] { "hint" }.Concat(Games.Hints(2)).ToArray()));

            Assert.Equal(Vector3.one, ((GameObject)Fields.Get(display, "_movementKeys")).transform.localScale);
            Assert.Contains(">  4 Cherry", game.Play("down"));
        }

        [Fact]
        public void HintsAskedForAgainWhileTheyStillSlideOutComeBack()
        {
            using var game = Games.Fresh();
            game.Play("left", "left", "right", "confirm", "hint");
            foreach (var blend in Object.FindObjectsOfType<SceneBlend>(true))
            {
                Fields.Set(blend, "_duration", 0.1f);
            }
            Fields.Set(Object.FindObjectOfType<HintsDisplay>(true), "_showHideDuration", 1f);

            Assert.Contains("hints next LEFT", game.Play("back", "hint"));
        }
    }
}
