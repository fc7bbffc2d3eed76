/*
 * Covers what a new player sees when the game starts: puzzle 1 with the movement tutorial and the
 * Gameplay input scheme, a camera centred on the floor, fps and late-update counters, and the
 * GameplayFrame.Instance lookup after a frame is replaced.
 */
using System.Text.RegularExpressions;
using Assets.Game.Scripts.GameLogic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StartTests
    {
        [Fact]
        public void ANewPlayerLandsInPuzzleOneWithTheMovementTutorial()
        {
            using var game = Games.Fresh();

            var screen = game.Screen();

            Assert.Contains("PUZZLE 1 \"First Steps\"", screen);
            Assert.Contains("#y..y#", screen);
            Assert.Contains("mentor: move with the arrow keys", screen);
            Assert.Contains("scheme Gameplay", screen);
        }

        [Fact]
        public void TheCameraLooksAtTheMiddleOfThePuzzlesFloor()
        {
            using var game = Games.Fresh();

            var position = Camera.main.transform.position;
            // Puzzle 1's row "#y..y#" spans columns 0 to 5, and their middle is 2.5.
            Assert.Equal(2.5f, position.x);
            Assert.Equal(1f, position.y);
        }

        [Fact]
        public void TheCountersShowTheFramesAndLateUpdatesOfTheLastSecond()
        {
            using var game = Games.Fresh();

            // The range 29 to 31 accepts one frame either side of 30 for each counter.
            var counts = Regex.Match(game.Play("wait 2.5"), @"fps (\d+) \| late updates (\d+)");
            Assert.InRange(int.Parse(counts.Groups[1].Value), 29, 31);
            Assert.InRange(int.Parse(counts.Groups[2].Value), 29, 31);
        }

        /// <summary>
        /// The old frame is destroyed and a short wait lets that finish. A frame added afterwards
        /// must be the one that Instance returns.
        /// </summary>
        [Fact]
        public void AGameplayFrameBuiltAgainAfterTheOldOneIsDestroyedIsTheOneFound()
        {
            using var game = Games.Fresh();
            Object.Destroy(GameplayFrame.Instance.gameObject);
            game.Send("wait 0.1");

            // AddComponent runs the new component's Awake at once, so Instance can be read on the
            // next line.
            var frame = new GameObject("GameplayFrame").AddComponent<GameplayFrame>();

            Assert.Same(frame, GameplayFrame.Instance);
        }
    }
}
