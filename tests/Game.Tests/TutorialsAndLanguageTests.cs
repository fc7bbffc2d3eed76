/*
 * Tests the start-up loading screen, the three mentor tutorials (movement, undo when stuck, map
 * controls), the Steam-chosen language with its sprite fallback, and the warnings log. The
 * tutorial tests start two hosts on one data folder to show that a tutorial, once completed, is
 * remembered through the saved flags in UserData.
 */
using System.IO;
using Assets.Game.Scripts.Audio;
using Assets.Game.Scripts.Data;
using Assets.Game.Scripts.Localization;
using Assets.Game.Scripts.Visual;
using Assets.Game.Scripts.Visual.Models;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class TutorialsAndLanguageTests
    {
        // Puzzles 1 and 2 solved (with the map tutorial), then puzzle 4, where the blue tiles meet and the lone yellow one is left.
        private static readonly string[] ToTheLoneYellowTile =
        {
            "left", "left", "right", "confirm", "left", "down", "left", "up", "up", "left", "down", "confirm", "left", "left", "left",
        };

        /// <summary>
        /// At start the loading screen shows and its theme plays. The first move removes the screen
        /// and sends the mentor away. After one more second, the LoadingScreenTheme object no
        /// longer exists.
        /// </summary>
        [Fact]
        public void TheLoadingScreenAndTheMovementTutorialGiveWayOnTheFirstMoveAndTheMentorLeaves()
        {
            using var game = Games.Fresh();
            Assert.Contains("(loading screen)", game.Screen());
            Assert.True(Object.FindObjectOfType<LoadingScreenTheme>().GetComponent<AudioSource>().isPlaying);

            var screen = game.Play("left");

            Assert.Contains("#y.y.#", screen);
            Assert.DoesNotContain("mentor:", screen);
            Assert.DoesNotContain("(loading screen)", screen);
            Assert.True(MentorModel.ActiveMentorModel.DisappearAnimationFinished);
            game.Play("wait 1");
            Assert.Null(Object.FindObjectOfType<LoadingScreenTheme>());
        }

        [Fact]
        public void WhenNoColourHasTwoTilesLeftOnlyUndoIsAcceptedAndTheTutorialIsNotShownAgain()
        {
            var folder = Games.NewDataFolder();
            using (var game = GameHost.Start(folder))
            {
                var stuck = game.Play(ToTheLoneYellowTile);
                Assert.Contains("#.....#", stuck);
                Assert.Contains("mentor: press undo", stuck);
                // While stuck, right and restart leave the screen exactly as it was, so only undo
                // has any effect.
                Assert.Equal(stuck, game.Play("right", "restart"));

                var undone = game.Play("undo");
                Assert.Contains("#b.b..#", undone);
                Assert.DoesNotContain("mentor:", undone);
                // Undo sets UndoExplained, and the next move shows no mentor.
                Assert.True(UserData.UndoExplained);
                Assert.DoesNotContain("mentor:", game.Play("left"));
            }
            using (var game = GameHost.Start(folder))
            {
                // On the next start, confirm and the last three lefts of ToTheLoneYellowTile reach
                // the same stuck grid, this time with no undo prompt.
                var stuck = game.Play("confirm", "left", "left", "left");
                Assert.Contains("#.....#", stuck);
                Assert.DoesNotContain("mentor:", stuck);
            }
        }

        [Fact]
        public void OnTheFirstMapVisitTheMentorAsksForRightThenConfirmAndNotAfterARestart()
        {
            var folder = Games.NewDataFolder();
            using (var game = GameHost.Start(folder))
            {
                var map = game.Play("left", "left");
                Assert.Contains("mentor: press right", map);
                // Confirm and down on spot 1 do not move the tutorial on. It still asks for right
                // and the cursor stays on spot 1.
                map = game.Play("confirm", "down");
                Assert.Contains("mentor: press right", map);
                Assert.Contains(">  1 First Steps", map);

                map = game.Play("right");
                Assert.Contains(">  2 Two Colours", map);
                Assert.Contains("mentor: press confirm", map);

                var puzzle = game.Play("confirm");
                Assert.Contains("PUZZLE 2", puzzle);
                // Entering puzzle 2 is what sets MapControlsExplained, so the next start opens on
                // the map with no mentor.
                Assert.True(UserData.MapControlsExplained);
            }
            using (var game = GameHost.Start(folder))
            {
                var map = game.Screen();
                Assert.Contains("MAP", map);
                Assert.DoesNotContain("mentor:", map);
            }
        }

        [Fact]
        public void TheLanguageFollowsSteamAndOneWithoutSpritesFallsBackToEnglish()
        {
            // The Steam language is given as a steam/language.txt file inside the data folder.
            var folder = Games.NewDataFolder();
            Directory.CreateDirectory(Path.Combine(folder, "steam"));
            File.WriteAllText(Path.Combine(folder, "steam", "language.txt"), "portuguese");

            using var game = GameHost.Start(folder);

            Assert.Contains("PUZZLE 1", game.Screen());
            Assert.Equal("Portuguese", LocalizedSpriteTable.Language);
            // The language has no logo sprite of its own, so the English one is returned.
            Assert.Equal("logo_en", LocalizedSpriteTable.Get("logo").name);
        }

        /// <summary>
        /// A 100000-character log from an earlier run must be replaced. Only the warning is
        /// written, not the plain message.
        /// </summary>
        [Fact]
        public void WarningsGoToANewLogEachStart()
        {
            var folder = Games.NewDataFolder();
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "log.txt"), new string('x', 100000));

            using (GameHost.Start(folder))
            {
                Debug.Log("a plain message");
                Debug.LogWarning("a warning");
            }

            var log = File.ReadAllText(Path.Combine(folder, "log.txt"));
            Assert.Contains("a warning", log);
            Assert.DoesNotContain("a plain message", log);
            Assert.DoesNotContain("xxx", log);
        }
    }
}
