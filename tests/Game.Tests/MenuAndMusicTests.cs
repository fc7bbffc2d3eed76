/*
 * Drives a fresh game host with key, click, hold and wait commands, then checks the rendered text
 * screen together with the objects those commands reach: the sound manager's audio sources, the
 * mixer wiring, player prefs, screen size and the save folder. Most tests first play ToTheMap so
 * the map and its menu button exist. Music() reports which clips are playing, and the music tests
 * call it after a 2.5 second wait. Tests that check what outlasts a restart make one data folder
 * with Games.NewDataFolder and start GameHost on it twice.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Game.Scripts.Audio;
using Assets.Game.Scripts.Data;
using Assets.Game.Scripts.Utilities;
using Assets.Game.Scripts.Visual;
using Assets.Game.Scripts.Visual.UI;
using Host;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

namespace Game.Tests
{
    public class MenuAndMusicTests
    {
        /// <summary>Puzzle 1 solved and the map tutorial done: the map with spot 2 selected and the menu button.</summary>
        private static readonly string[] ToTheMap = { "left", "left", "right", "confirm", "back" };

        /// <summary>The music clips playing now (main theme and ambient loops).</summary>
        private static string Music() =>
            string.Join(", ", SoundManager.Instance.GetComponents<AudioSource>().Where(s => s.isPlaying && s.clip != null).Select(s => s.clip.name));

        /// <summary>
        /// The menu opens with its cursor on Back whether it comes from the menu key or the menu
        /// button. A clicked row takes the cursor, and the Credits page is left through
        /// CloseCredits.
        /// </summary>
        [Fact]
        public void TheMenuKeyAndTheMenuButtonOpenTheMenuWithTheCursorOnBackAClickedSliderTakesTheCursorBackClosesIt()
        {
            using var game = Games.Fresh();
            // Only the map screen lists MenuButton among its buttons, so this also confirms that
            // ToTheMap ended on the map.
            Assert.Contains("buttons: MenuButton", game.Play(ToTheMap));

            Assert.StartsWith("MAIN MENU\n> Back", game.Play("menu"));
            // Left then confirm on Back closes the menu. The "> " prefix shows that the map kept
            // spot 2 selected.
            var screen = game.Play("left", "confirm");
            Assert.StartsWith("MAP", screen);
            Assert.Contains(">  2 Two Colours", screen);

            Assert.StartsWith("MAIN MENU\n> Back", game.Play("click MenuButton"));
            // Clicking a slider only moves the cursor to it, and the volume stays at its default
            // of 0 dB.
            Assert.Contains("> MusicVolume 0 dB", game.Play("click MusicVolume"));
            Assert.StartsWith("CREDITS\n> CloseCredits", game.Play("click Credits"));
            Assert.StartsWith("MAIN MENU", game.Play("click CloseCredits"));
            Assert.StartsWith("MAP", game.Play("click Back"));
        }

        /// <summary>
        /// Each row is checked against the object it drives: BackgroundPatternManager's speed,
        /// EngineLoop.LastOpenedUrl, Screen.width, the pref_MusicVolume player pref and
        /// GameHost.HasQuit.
        /// </summary>
        [Fact]
        public void TheMenuRowsSwitchTheBackgroundOpenTheLinkSetTheResolutionAndVolumeAndQuit()
        {
            using var game = Games.Fresh();
            game.Play(ToTheMap);

            Assert.Contains("BackgroundMovement off", game.Play("menu", "click BackgroundMovement"));
            Assert.Equal(0f, BackgroundPatternManager.Instance.BackgroundSpeed);
            game.Play("click Website");
            Assert.Equal("https://puzzle-game.example/", EngineLoop.LastOpenedUrl);

            // The open list marks the current resolution in brackets and runs from widest to
            // narrowest. From 1920x1080, two downs reach 1280x720.
            Assert.Contains("  Resolution 2560x1440 [1920x1080] 1600x900 1280x720", game.Play("click Resolution"));
            Assert.Contains("> Resolution 1280x720", game.Play("down", "down", "confirm"));
            Assert.Equal(1280, Screen.width);
            // Down moves to MusicVolume and one left lowers it one step, from 0 to -8 dB. The same
            // value is saved under pref_MusicVolume.
            Assert.Contains("> MusicVolume -8 dB", game.Play("down", "left"));
            Assert.Equal(-8f, PlayerPrefs.GetFloat("pref_MusicVolume"));

            Assert.Equal("bye", game.Play("click Quit"));
            Assert.True(game.HasQuit);
        }

        /// <summary>
        /// Checks the wiring, not the loudness. The playing map theme's mixer group must belong to
        /// the mixer held in the MusicVolume row's _mixer field, and that row's _parameterName must
        /// be the group name plus "Volume". For example, a group named Music would need the
        /// parameter MusicVolume.
        /// </summary>
        [Fact]
        public void TheMusicThemePlaysThroughTheMixerGroupWhoseVolumeTheMusicVolumeRowSets()
        {
            using var game = Games.Fresh();
            game.Play(ToTheMap);
            game.Play("wait 2.5");

            // Single fails unless exactly one source is playing the "Meadow map" clip.
            var theme = SoundManager.Instance.GetComponents<AudioSource>().Single(s => s.isPlaying && s.clip != null && s.clip.name == "Meadow map");
            // Passing true includes inactive objects, so the row is found whether or not the menu
            // is open.
            var row = Object.FindObjectsOfType<SerializedAudioMixerParameter>(true).Single(p => p.name == "MusicVolume");
            var group = theme.outputAudioMixerGroup;
            Assert.NotNull(group);
            Assert.Same(Fields.Get(row, "_mixer"), group.audioMixer);
            Assert.Equal(Fields.Get(row, "_parameterName"), group.name + "Volume");
            // GetComponent returns the first AudioSource on the sound manager. It must route to
            // the "Sounds" group, apart from the music group checked above.
            Assert.Equal("Sounds", SoundManager.Instance.GetComponent<AudioSource>().outputAudioMixerGroup.name);
        }

        /// <summary>
        /// Three holds are compared. A 1 second hold changes nothing. A 3.2 second hold changes
        /// nothing while the button's _interactable is false. A 3.2 second hold on an interactable
        /// button drops the stars from 1 to 0, leaves only puzzle 1 on the map, and the second host
        /// on the same folder still shows 0 stars.
        /// </summary>
        [Fact]
        public void DeleteProgressHeldForItsFullTimeResetsTheMapAndTheSaveLetGoEarlyNothing()
        {
            var folder = Games.NewDataFolder();
            using (var game = GameHost.Start(folder))
            {
                game.Play(ToTheMap);
                Assert.Contains("MAP  stars 1 of 73", game.Play("menu", "hold DeleteProgress 1", "click Back"));
                // Passing true includes inactive objects, because the menu is closed again by the
                // time this runs.
                var button = Object.FindObjectOfType<MultiStepConfirmationButton>(true);
                Fields.Set(button, "_interactable", false);
                Assert.Contains("MAP  stars 1 of 73", game.Play("menu", "hold DeleteProgress 3.2", "click Back"));
                Fields.Set(button, "_interactable", true);

                var screen = game.Play("menu", "hold DeleteProgress 3.2", "click Back");
                Assert.Contains("MAP  stars 0 of 73", screen);
                Assert.Contains(">  1 First Steps          ready", screen);
                Assert.DoesNotContain("2 Two Colours", screen);
            }
            // A second host on the same folder shows whether the reset reached the save as well as
            // the screen.
            using (var game = GameHost.Start(folder))
            {
                Assert.Contains("MAP  stars 0 of 73", game.Screen());
            }
        }

        /// <summary>
        /// One "music" key press switches both music and sound effects. The first host turns them
        /// off. The second host reads MusicEnabled back as false, and one press turns both on
        /// again.
        /// </summary>
        [Fact]
        public void TheMusicKeyTurnsMusicAndSoundsOffAndOnAndTheSwitchOutlastsARestart()
        {
            var folder = Games.NewDataFolder();
            using (var game = GameHost.Start(folder))
            {
                Assert.Contains("music off", game.Play("music"));
                Assert.False(SoundManager.Instance.SoundEffectsEnabled);
                // Two lefts solve puzzle 1 and open the map, where the map theme would start.
                game.Play("left", "left", "wait 2.5");
                // An empty string means that no source is playing a clip.
                Assert.Equal("", Music());
            }
            using (var game = GameHost.Start(folder))
            {
                Assert.False(SoundManager.Instance.MusicEnabled);
                game.Play("music", "wait 2.5");
                Assert.True(SoundManager.Instance.SoundEffectsEnabled);
                Assert.Contains("Meadow map", Music());
            }
        }

        [Fact]
        public void MusicSwitchedOffAndOnWhileTheMapThemeFadesToThePuzzleThemePlaysThePuzzleTheme()
        {
            using var game = Games.Fresh();
            game.Play(ToTheMap);

            // Confirm opens puzzle 2, and the music is switched off and straight back on before
            // the wait ends.
            game.Play("wait 2.5", "confirm", "music", "music", "wait 2.5");
            // The trailing comma requires at least one more playing clip after the puzzle theme.
            Assert.StartsWith("Meadow puzzle,", Music());
        }

        /// <summary>
        /// Puzzle 2's area is changed to Volcano in a copy of the host's puzzles. Moving the map
        /// cursor from spot 1 to spot 2 should therefore change the theme's area, and entering the
        /// puzzle should keep it.
        /// </summary>
        [Fact]
        public void TheMusicIsTheThemeOfTheSelectedPuzzlesAreaOnTheMapAndInThePuzzle()
        {
            // Puzzle 2 moved to the second area
            var puzzles = Path.Combine(Games.NewDataFolder(), "Puzzles");
            Directory.CreateDirectory(puzzles);
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Puzzles")))
            {
                var text = File.ReadAllText(file);
                // Only the file ending in 02-two-colours.txt is rewritten. Every other file is
                // copied unchanged.
                File.WriteAllText(Path.Combine(puzzles, Path.GetFileName(file)), file.EndsWith("02-two-colours.txt") ? text.Replace("area Meadow", "area Volcano") : text);
            }
            // The second NewDataFolder call gives a fresh save, separate from the folder that
            // holds the edited puzzles.
            using var game = GameHost.Start(Games.NewDataFolder(), puzzles);

            game.Play("left", "left", "wait 2.5");
            Assert.StartsWith("Meadow map,", Music());
            game.Play("right", "wait 2.5");
            Assert.StartsWith("Volcano map,", Music());
            game.Play("confirm", "wait 2.5");
            Assert.StartsWith("Volcano puzzle,", Music());
        }

        /// <summary>
        /// A destroyed CollectedStarsDisplay must not remain subscribed to the private static
        /// ResolutionChanged event.
        /// </summary>
        [Fact]
        public void ADestroyedStarsCounterIsLetGoOfByTheResolutionChange()
        {
            using var game = Games.Fresh();
            game.Play(ToTheMap);
            var display = Object.FindObjectOfType<CollectedStarsDisplay>(true);

            Object.Destroy(display.gameObject);
            // Object.Destroy takes effect at the end of the frame, so a short wait is needed
            // before the handlers are read.
            game.Play("wait 0.1");

            var handlers = (Delegate)typeof(VideoSettings).GetField(nameof(VideoSettings.ResolutionChanged), BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // ReferenceEquals is used because Unity's == treats a destroyed object as equal to
            // null.
            Assert.DoesNotContain(handlers.GetInvocationList(), h => ReferenceEquals(h.Target, display));
        }
    }
}
