/*
 * Tests puzzle pieces in play. Each test builds a two-puzzle set, enters puzzle 2, sends moves and
 * undos, and compares rows of the text grid, sometimes with private fields of visual components
 * read through Fields.Get. Enter writes host puzzle 1 as 01.txt, the chosen puzzle as 02.txt and a
 * map that links them, then starts a host and plays through puzzle 1 into puzzle 2. Puzzle and At
 * reach the live grid through GameplayFrame.Instance, so they work only while a game is running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Game.Scripts.Audio;
using Assets.Game.Scripts.Data;
using Assets.Game.Scripts.GameLogic;
using Assets.Game.Scripts.PuzzleSystem;
using Assets.Game.Scripts.PuzzleSystem.PuzzleTiles;
using Assets.Game.Scripts.Visual.Effects;
using Assets.Game.Scripts.Visual.Models;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The puzzle's pieces in play: a new player solves puzzle 1, then picks the puzzle on the map (one of the host's
    /// puzzles or one written here) and plays it.
    /// </summary>
    public class PuzzlePiecesTests
    {
        /// <summary>
        /// The host's puzzle text files, copied into the test output directory.
        /// </summary>
        private static readonly string HostPuzzles = Path.Combine(AppContext.BaseDirectory, "Puzzles");

        /// <summary>
        /// The puzzle argument is either a host file name ending in .txt or the puzzle text itself.
        /// The id comes from the first line that starts with "id ". For text that begins "id 211",
        /// the map gets "final 211", "node 101 order 1 at 0,0 next 211" and "node 211 order 2 at
        /// 2,0 required 101", so puzzle 2 unlocks once puzzle 1 (node 101) is solved.
        /// </summary>
        private static GameHost Enter(string puzzle)
        {
            // The "-puzzles" suffix keeps the puzzle folder apart from the save folder that a
            // separate NewDataFolder call creates below.
            var folder = Games.NewDataFolder() + "-puzzles";
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(HostPuzzles, "01-first-steps.txt"), Path.Combine(folder, "01.txt"));
            var text = puzzle.EndsWith(".txt") ? File.ReadAllText(Path.Combine(HostPuzzles, puzzle)) : puzzle;
            File.WriteAllText(Path.Combine(folder, "02.txt"), text);
            // Substring(3) removes "id " and Trim removes any trailing '\r'. First throws if the
            // text has no id line.
            var id = text.Split('\n').First(line => line.StartsWith("id ")).Substring(3).Trim();
            File.WriteAllText(Path.Combine(folder, "map.txt"), $"start 101\nfinal {id}\nnode 101 order 1 at 0,0 next {id}\nnode {id} order 2 at 2,0 required 101\n");
            var game = GameHost.Start(Games.NewDataFolder(), folder);
            // Two lefts solve puzzle 1, right selects spot 2 on the map, and confirm enters it.
            Assert.Contains("PUZZLE 2", game.Play("left", "left", "right", "confirm"));
            return game;
        }

        private static Puzzle Puzzle => (Puzzle)GameplayFrame.Instance.PuzzleManager.GridAccessor;

        /// <summary>The cell at column c, row r of the puzzle's text (rows counted from the top).</summary>
        private static Cell At(int c, int r) => Puzzle.ToCell(new Vector2(c, Puzzle.NumberVertical - 1 - r));

        /// <summary>
        /// Three lefts leave the sticky block above the tile, and the block's Down strand sprite
        /// turns on. One right moves both pieces together. Two undos separate them again and hide
        /// the strand.
        /// </summary>
        [Fact]
        public void AStickyBlockGluesTheTileItTouchesAndTheGroupMovesAsOne()
        {
            using var game = Enter("03-sticky-block.txt");

            var screen = game.Play("left", "left", "left");
            // The strand is taken from the manager's private _default contacts model.
            var strand = ((StickyBlockContactsModel)Fields.Get(Puzzle.GetComponentInChildren<StickyBlockContactsModelManager>(), "_default")).Down;

            Assert.Contains("#..S...#\n#y.Y...#", screen);
            Assert.True(((SpriteRenderer)Fields.Get(strand, "_target")).gameObject.activeSelf);
            Assert.Contains("#...S..#\n#.y.Y..#", game.Send("right"));
            Assert.Contains("#..S...#\n#y..y..#", game.Play("undo", "undo"));
            Assert.False(((SpriteRenderer)Fields.Get(strand, "_target")).gameObject.activeSelf);
        }

        /// <summary>
        /// The cherry's two targets show as '+'. After one right, the tile that took the cherry
        /// stands on the first target, and the copy made on the second target combines with the y
        /// below it, so that y is gone too. Undo restores all of it.
        /// </summary>
        [Fact]
        public void ATileThatTakesACherryGoesToItsFirstTargetAndACopyAppearsOnTheOtherToCombine()
        {
            using var game = Enter("id 211\nname Cherry Copies\narea Meadow\ncherry 3,1 targets 5,1 1,3\ngrid\n#######\n#.yC..#\n#.....#\n#.....#\n#y#...#\n#######\n");

            Assert.Contains("#.yC.+#\n#.....#\n#+....#\n#y#...#", game.Screen());
            Assert.Contains("#....y#\n#.....#\n#.....#\n#.#...#", game.Send("right"));
            Assert.Contains("#.yC.+#\n#.....#\n#+....#\n#y#...#", game.Send("undo"));
        }

        [Fact]
        public void ACherryWithABlockedTargetPlaysTheDuplicateFailEffect()
        {
            // Target 5,2 already holds a b, so the copy cannot be placed there.
            using var game = Enter("id 212\nname Cherry Blocked\narea Meadow\ncherry 3,1 targets 4,1 5,2\ngrid\n#######\n#.yC..#\n#....b#\n#b....#\n#######\n");

            var screen = game.Send("right");

            Assert.Contains("#..y..#\n#....b#", screen);
            // The fail effect must sit on the cherry's own cell, 3,1. Unity's Vector3 == compares
            // approximately.
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<DuplicateFailEffect>(), effect => effect.transform.position == At(3, 1).Position);
            Assert.Contains("#.yC+.#\n#....b#", game.Send("undo"));
        }

        /// <summary>
        /// After the first right, the blank w sits beside the seed s. After the second, a y stands
        /// where they met. Undo brings back the w and the s.
        /// </summary>
        [Fact]
        public void ABlankTileThatMeetsASeedMakesTheSeedsTileAppear()
        {
            using var game = Enter("09-baby-seed.txt");

            Assert.Contains("#.ws.y#", game.Send("right"));
            Assert.Contains("#..y.y#", game.Send("right"));
            Assert.Contains("#.ws.y#", game.Send("undo"));
        }

        [Fact]
        public void LavaVaporizesWhatEndsAMoveOnItAndABlockTurnsItSolid()
        {
            // Three clusters, a seed and a cherry share a column with the lava at column 3, so a
            // single right moves all of them at once.
            using var game = Enter("id 213\nname Lava\narea Volcano\ncluster 1 1,1 2,1\ncluster 2 1,2 2,2\ncluster 3 1,3 2,3\nseed 2,2 y\ncherry 2,3 targets 5,3\n" +
                                   "grid\n########\n#yS~...#\n#ws~...#\n#bC~..b#\n#y~....#\n########\n");

            var screen = game.Send("right");
            // The lava at column 3, row 1 has exactly one LavaTile property. Its deco shows which
            // state the lava is in.
            var deco = At(3, 1).Properties.OfType<LavaTile>().Single().GetComponentInChildren<DecoLavaTile>();

            // The block that ended on lava at 3,1 turned it solid ('='), and the y that ended on
            // lava at 2,4 was removed. The deco switches from its active to its inactive state.
            Assert.Contains("#.y=...#\n#.w~...#\n#.b~..b#\n#.~....#", screen);
            Assert.True(((GameObject)Fields.Get(deco, "_inactiveState")).activeSelf);
            Assert.False(((GameObject)Fields.Get(deco, "_activeState")).activeSelf);
            // The y can now stand on the solidified lava. The b that ended on the lava at 3,3 is
            // gone and the '~' remains.
            Assert.Contains("#..y...#", screen = game.Send("right"));
            Assert.Contains("#..~..b#", screen);
            // Two undos restore every piece, the cherry target '+' and the lava's active state.
            Assert.Contains("#YS~...#\n#Ws~...#\n#BC~.+b#\n#y~....#", game.Play("undo", "undo"));
            Assert.True(((GameObject)Fields.Get(deco, "_activeState")).activeSelf);
        }

        /// <summary>
        /// Moving left combines the two free y tiles in row 1. The game stays on puzzle 2 because
        /// the ice at 2,2 still holds a y.
        /// </summary>
        [Fact]
        public void AnIceBlockHoldingATileKeepsThePuzzleFromBeingSolved()
        {
            using var game = Enter("id 214\nname Ice\narea Volcano\nice 2,2 y\ngrid\n#######\n#y.y..#\n#.I~..#\n#######\n");

            var screen = game.Send("left");

            Assert.Contains("PUZZLE 2", screen);
            Assert.Contains("#.....#\n#.I~..#", screen);
        }

        [Fact]
        public void AnIceBlockMeltedInLavaFreesItsTileAndThePuzzleIsSolved()
        {
            using var game = Enter("10-lava-and-ice.txt");

            Assert.Contains("#.YI~.#", game.Send("right"));
            Assert.Contains("#...=.#", game.Send("right"));
            Assert.Contains("#.YI~.#", game.Send("undo"));
            // Three more rights solve the puzzle, and the map then lists it as finished.
            Assert.Contains("2 Lava And Ice         finished", game.Play("right", "right", "right"));
        }

        [Fact]
        public void AGravityCellCarriesTheTileThatEndsAMoveOnIt()
        {
            using var game = Enter("11-gravity.txt");

            // The first right leaves the y beside the gravity cell v. The second puts it on v, and
            // it is carried down one row.
            Assert.Contains("#.yv..#\n#.....#", game.Send("right"));
            Assert.Contains("#..v..#\n#..y..#", game.Send("right"));
            Assert.Contains("#.yv..#\n#.....#", game.Send("undo"));
        }

        [Fact]
        public void ATriggerAndAGoalFireAsOccupantsComeAndGo()
        {
            // The trigger sits at 3,1 and the goal at 3,2. Goal.Enter is static, so that handler
            // listens to every goal.
            using var game = Enter("id 216\nname Triggers\narea Meadow\ngrid\n#######\n#y.o.r#\n#b.*..#\n#....b#\n#######\n");
            var trigger = (CellEventTrigger)At(3, 1).Properties.Single();
            var events = new List<string>();
            trigger.Enter += (source, occupant) => events.Add("enter");
            trigger.Exit += (source, occupant) => events.Add("exit");
            Goal.Enter += (goal, occupant) => events.Add("goal");

            Assert.Contains("#y.o.r#\n#b.*..#", game.Screen());
            Assert.Contains("#..y.r#\n#..b..#", game.Play("right", "right"));
            // The entries are sorted because the trigger and goal events may arrive in either
            // order. Two rights put y on the trigger and b on the goal.
            Assert.Equal(new[] { "enter", "goal" }, events.OrderBy(e => e));
            Assert.Contains("#..oyr#\n#..*b.#", game.Send("right"));
            Assert.Equal("exit", events.Last());
            Assert.Contains("#.yor.#\n#.b*..#", game.Play("undo", "left"));
            // The undo and the left move together add only one more exit, and no second enter or
            // goal.
            Assert.Equal(new[] { "enter", "exit", "exit", "goal" }, events.OrderBy(e => e));
        }

        [Fact]
        public void TilesOfOneColourThatTouchCombineUnlessABlockerMakesItFailAndUndoBringsThemBack()
        {
            // Two b tiles touch on row 2. The one at 1,2 gets a CombinationBlocker.
            using var game = Enter("id 215\nname Rules\narea Meadow\ngrid\n#######\n#y.yb.#\n#bb...#\n#######\n");
            var blocked = (PuzzleTile)At(1, 2).Occupant;

            Puzzle.AddProperty<CombinationBlocker>(blocked.Cell, null);
            // UpdateState is called directly so the rules see the new blocker without waiting for
            // a move.
            GameplayFrame.Instance.GameRules.UpdateState(new List<ICellOccupant> { blocked });

            // The fail sound is read from the player's private queue.
            Assert.Contains((List<SoundEffect>)Fields.Get(UnityEngine.Object.FindObjectOfType<SoundEffectsPlayer>(), "_soundEffectsToPlay"), sfx => sfx.name == "CombineFailed");
            // The yellow tiles in row 1 still combine. The blocked blue pair stays as it was.
            Assert.Contains("#..b..#\n#bb...#", game.Send("left"));
            Assert.Contains("#y.yb.#\n#bb...#", game.Send("undo"));
        }

        /// <summary>
        /// Once the observer is destroyed, playing through puzzle 1 into puzzle 2 must not raise
        /// its Changed event.
        /// </summary>
        [Fact]
        public void ADestroyedTilesObserverIsToldOfNoFurtherPuzzles()
        {
            using var game = Games.Fresh();
            var observer = PuzzleTilesObserver.Instance;
            observer.AddIdToObserve(UnityEngine.Object.FindObjectOfType<PuzzleTile>().Id);
            var changes = 0;
            observer.Changed += (id, count) => changes++;
            UnityEngine.Object.Destroy(observer.gameObject);

            game.Play("left", "left", "right", "confirm", "left");

            Assert.Equal(0, changes);
        }
    }
}
