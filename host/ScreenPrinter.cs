/*
 * Renders what the game currently shows as plain text. Print picks one main view by priority: the
 * open main menu, then an active puzzle, then an active map, and otherwise a blend placeholder. It
 * then appends the overlays and a frame-rate line. Private state is read through Loader.Get. The
 * move count comes from events subscribed in the constructor, so the scene must already be built
 * when the printer is created.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Game.Scripts.Audio;
using Assets.Game.Scripts.Data;
using Assets.Game.Scripts.GameLogic;
using Assets.Game.Scripts.PuzzleSystem;
using Assets.Game.Scripts.PuzzleSystem.PuzzleTiles;
using Assets.Game.Scripts.Visual;
using Assets.Game.Scripts.Visual.UI;
using Assets.Utilities.Types.Encoded;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ModelSpeechBubble = Assets.Game.Scripts.Visual.Models.SpeechBubble;

namespace Host
{
    /// <summary>
    /// Prints what the screen shows: the open menu, the puzzle grid with its status line, or the map; and what lies
    /// over it (tutorial bubble, loading screen, well done, credits).
    /// </summary>
    internal sealed class ScreenPrinter
    {
        private readonly SceneBuilder _scene;
        private readonly PuzzleLoader _puzzles;
        /// <summary>
        /// The number of finished beats since the last puzzle load, shown as moves.
        /// </summary>
        private int _moves;

        public ScreenPrinter(SceneBuilder scene, PuzzleLoader puzzles)
        {
            _scene = scene;
            _puzzles = puzzles;
            var frame = scene.Frame;
            // Each finished beat adds one move, and each puzzle load resets the count to zero.
            frame.BeatBasedActionManager.Finished += () => _moves++;
            frame.PuzzleManager.PuzzleLoaded += puzzle => _moves = 0;
        }

        public string Print()
        {
            var text = new StringBuilder();
            var frame = _scene.Frame;
            // Null when the grid accessor is not a Puzzle.
            var puzzle = frame.PuzzleManager.GridAccessor as Puzzle;
            // The menu is printed only while it is open and its UI is active; otherwise the puzzle
            // is tried, then the map.
            if (_scene.MainMenuDisplay.IsOpen && _scene.MainMenuUi.gameObject.activeInHierarchy)
            {
                PrintMenu(text);
            }
            else if (puzzle != null && puzzle.gameObject.activeInHierarchy)
            {
                PrintPuzzle(text, puzzle);
            }
            else if (frame.PuzzleMap != null && frame.PuzzleMap.gameObject.activeInHierarchy)
            {
                PrintMap(text, frame.PuzzleMap);
            }
            else
            {
                // No main view is active, as during a transition between views.
                text.AppendLine("(blend)");
            }
            PrintOverlays(text);
            // TrimEnd drops the final line break.
            return text.ToString().TrimEnd();
        }

        private void PrintPuzzle(StringBuilder text, Puzzle puzzle)
        {
            // If the puzzle is missing from the data or from the map, its name or order prints as
            // empty.
            var data = _puzzles.Find(puzzle.Id);
            var order = _puzzles.Map.Nodes.Find(n => n.Id == puzzle.Id)?.Order;
            text.AppendLine($"PUZZLE {order} \"{data?.Name}\"");
            // The cells that any active cherry targets; they print as '+' only where nothing else
            // is drawn.
            var targets = new HashSet<Cell>();
            foreach (var cherry in puzzle.CellOccupants.OfType<Cherry>().Where(Active))
            {
                foreach (var target in (Transform[])Loader.Get(cherry, "_targetPositions"))
                {
                    targets.Add(puzzle.ToCell(target.position));
                }
            }
            // Rows print from the top down: with NumberVertical 3, j runs 2, 1, 0, so the top row
            // comes first.
            for (var j = puzzle.NumberVertical - 1; j >= 0; j--)
            {
                var row = new StringBuilder();
                for (var i = 0; i < puzzle.NumberHorizontal; i++)
                {
                    row.Append(Symbol(puzzle.ToCell(new Vector2(i, j)), targets));
                }
                text.AppendLine(row.ToString());
            }
            var frame = _scene.Frame;
            var hints = HintsManager.Instance;
            // Hints column: the next key while hints are active; otherwise unlocked or locked if
            // the puzzle has hints; otherwise none.
            text.AppendLine($"moves {_moves} | snapshots {frame.SnapshotManager.SnapshotsCount} | scheme {frame.PlayerInput.InputScheme} | " +
                            $"hints {(hints.Active ? "next " + NextHint() : hints.HasHints(puzzle.Id) ? (UserData.IsHintUnlocked(puzzle.Id).Value ? "unlocked" : "locked") : "none")} | " +
                            $"music {(SoundManager.Instance.MusicEnabled ? "on" : "off")}");
            // a button left out of the panel's setup (the hints button of a puzzle without hints) stays where it was hidden
            var buttons = _scene.RightPanel.GetComponentsInChildren<CustomButton>().Select(b => b.name)
                .Where(b => b != "Hints" || UiManager.Instance.ActiveInGameUiSetup != UiManager.InGameUiSetup.DefaultWithoutHintsButton).ToArray();
            if (buttons.Length > 0)
            {
                text.AppendLine("buttons: " + string.Join(" ", buttons));
            }
            // The undo stack prints only while its display is visible, as the number of its item
            // cards.
            var stack = Object.FindObjectOfType<SnapshotsDisplay>();
            if (stack != null && (bool)Loader.Get(stack, "_isVisible"))
            {
                text.AppendLine($"undo stack: {stack.GetComponentsInChildren<SnapshotItem>().Length} cards");
            }
        }

        /// <summary>
        /// Priority order: a wall, then an active occupant, then the first cell property with a
        /// case below, then a cherry target, and otherwise '.'. A tile prints its colour letter, in
        /// upper case while it belongs to a cluster.
        /// </summary>
        private static char Symbol(Cell cell, HashSet<Cell> targets)
        {
            if (cell.IsWall)
            {
                return '#';
            }
            var occupant = cell.Occupant?.Behaviour;
            if (occupant != null && occupant.gameObject.activeInHierarchy)
            {
                switch (occupant)
                {
                    case PuzzleTile tile:
                        var letter = Prefabs.Colours.FirstOrDefault(c => c.Id == tile.Id).Letter;
                        return tile.Cluster != null ? char.ToUpperInvariant(letter) : letter;
                    case StickyBlock _:
                        return 'S';
                    case Cherry _:
                        return 'C';
                    case BabySeed _:
                        return 's';
                    case IceBlock _:
                        return 'I';
                    default:
                        return 'J';
                }
            }
            // A null property list counts as empty, and properties without a case are skipped.
            foreach (var property in cell.Properties ?? new List<ICellProperty>())
            {
                switch (property)
                {
                    case LavaTile lava:
                        return lava.IsActive ? '~' : '=';
                    case CellEventTrigger _:
                        return 'o';
                    case Goal _:
                        return '*';
                    case GravityEffect gravity:
                        var d = gravity.Direction;
                        // An x beyond ±0.5 decides first; otherwise the sign of y decides, so
                        // (0.7, 0.7) prints '>' and (0, 0) prints 'v'.
                        return d.x > 0.5f ? '>' : d.x < -0.5f ? '<' : d.y > 0f ? '^' : 'v';
                }
            }
            // '+' marks an empty cell that a cherry targets.
            return targets.Contains(cell) ? '+' : '.';
        }

        /// <summary>
        /// Returns the upper-cased name of the first active child of HintKeys; if the keys are
        /// hidden or none is active, it returns "(undo first)".
        /// </summary>
        private string NextHint()
        {
            var keys = _scene.HintKeys.transform;
            var shown = keys != null && keys.gameObject.activeInHierarchy ? keys.Cast<Transform>().FirstOrDefault(t => t.gameObject.activeSelf) : null;
            return shown != null ? shown.name.ToUpperInvariant() : "(undo first)";
        }

        private void PrintMap(StringBuilder text, PuzzleMap map)
        {
            text.AppendLine($"MAP  stars {map.SolvedPuzzlesCount} of {map.TotalPuzzlesCount}");
            var selected = (MapSpot)Loader.Get(map, "_selectedSpot");
            // A spot gets the '>' prefix only when it is the selected spot and the marker is
            // visible.
            var marker = ((Component)Loader.Get(map, "_selectedSpotMarker")).gameObject.activeInHierarchy;
            // a hidden spot is not on the screen
            foreach (var spot in ((MapSpot[])Loader.Get(map, "_mapSpots") ?? new MapSpot[0]).Where(s => s != null && s.State != MapSpot.MapSpotState.Hidden))
            {
                var node = _puzzles.Map.Nodes.Find(n => n.Id == spot.PuzzleId);
                // Every state other than locked or ready prints as finished; hidden spots were
                // already filtered out.
                var state = spot.State == MapSpot.MapSpotState.LockedByDependency ? "locked" :
                    spot.State == MapSpot.MapSpotState.Ready ? "ready" : "finished";
                // a ready spot shows its colour: the bonus colour for a bonus puzzle
                state += spot.State == MapSpot.MapSpotState.Ready && ((SpriteRenderer)Loader.Get(spot, "_readyInnerSpot")).color.Equals(Loader.Get(spot, "_bonusColor")) ? " bonus" : "";
                // The order is right-aligned in 2 columns and the name left-aligned in 20.
                text.AppendLine($"{(spot == selected && marker ? ">" : " ")} {node.Order,2} {_puzzles.Find(spot.PuzzleId).Name,-20} {state}");
            }
            if (_scene.MenuButton.activeInHierarchy)
            {
                text.AppendLine("buttons: MenuButton");
            }
        }

        /// <summary>
        /// Lists the menu rows and marks the one the cursor targets; in credits mode the
        /// achievements are left out.
        /// </summary>
        private void PrintMenu(StringBuilder text)
        {
            var ui = _scene.MainMenuUi.transform;
            var credits = _scene.CreditsContainer.activeInHierarchy;
            text.AppendLine(credits ? "CREDITS" : "MAIN MENU");
            // the row the UI cursor stands on
            var selected = ((Component)Loader.Get(ui.GetComponentInChildren<UiCursor>(), "_target"))?.gameObject;
            // By default GetComponentsInChildren skips inactive objects, so only visible rows are
            // listed.
            foreach (var button in ui.GetComponentsInChildren<Selectable>())
            {
                text.AppendLine($"{(button.gameObject == selected ? ">" : " ")} {button.name}{Setting(button)}");
            }
            if (!credits)
            {
                // The count comes first, then the values of the unlocked badges joined by commas.
                var badges = ui.GetComponentsInChildren<AchievementBadge>().Where(b => b.IsUnlocked).Select(b => b.Value.ToString()).ToArray();
                text.AppendLine($"achievements {badges.Length}: {string.Join(", ", badges)}");
            }
        }

        /// <summary>
        /// What a menu row shows beside its name: a switch, a slider's level, a dropdown's choice (its options while open).
        /// </summary>
        private static string Setting(Selectable row) => row switch
        {
            _ when row.GetComponent<BackgroundMovementToggleButton>() != null => BackgroundPatternManager.Instance.EnableBackgroundMovement ? " on" : " off",
            Slider slider => $" {slider.value:0} dB",
            TMP_Dropdown dropdown when dropdown.IsExpanded => " " + string.Join(" ", dropdown.options.Select((o, i) => i == (int)Loader.Get(dropdown, "_highlighted") ? $"[{o.text}]" : o.text)),
            TMP_Dropdown dropdown => " " + dropdown.options[dropdown.value].text,
            _ => "",
        };

        /// <summary>
        /// Each overlay is checked on its own, so several can print together.
        /// </summary>
        private void PrintOverlays(StringBuilder text)
        {
            var content = MentorSays();
            if (content != null)
            {
                // Maps the name of the bubble's active keyboard child to an instruction; any other
                // name reads as confirm.
                text.AppendLine("mentor: " + content switch
                {
                    "Movement" => "move with the arrow keys",
                    "Undo" => "press undo",
                    "MoveRight" => "press right",
                    _ => "press confirm",
                });
            }
            if (LoadingScreen.IsActive)
            {
                text.AppendLine("(loading screen)");
            }
            if (_scene.WellDone.activeInHierarchy)
            {
                text.AppendLine("WELL DONE!");
            }
            if (_scene.CreditsContent.activeInHierarchy)
            {
                text.AppendLine("CREDITS: thanks for playing");
            }
            // The text always ends with the values of the two counter labels.
            text.AppendLine($"fps {_scene.FpsLabel.Value} | late updates {_scene.LateUpdatesLabel.Value}");
        }

        /// <summary>
        /// The input the mentor's speech bubble asks for (Movement, Undo, MoveRight, Confirm), or null.
        /// </summary>
        public static string MentorSays()
        {
            // With no active bubble, keyboard stays null and the method returns null.
            var bubble = ModelSpeechBubble.ActiveSpeechBubble;
            var keyboard = bubble != null ? (GameObject)Loader.Get(bubble, "_keyboard") : null;
            // The name of the first active child of the keyboard object, or null when none is
            // active.
            return keyboard?.transform.Cast<Transform>().FirstOrDefault(t => t.gameObject.activeSelf)?.name;
        }

        /// <summary>
        /// Unity's overloaded != also treats destroyed components as null.
        /// </summary>
        private static bool Active(Component component) => component != null && component.gameObject.activeInHierarchy;
    }
}
