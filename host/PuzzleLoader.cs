/*
 * Reads a folder of puzzle files and turns each puzzle into a prefab object tree. The constructor
 * reads map.txt, parses every other .txt file as puzzle data, and keeps only the puzzles named by
 * map nodes, in node order. BuildPrefab walks every grid character, row by row. Wall and blank
 * characters become template cells, and other characters become copies of the matching prefab,
 * parented to a new root. Each object gets its private fields through Set, and a position whose y
 * is flipped so the top text row is the highest grid row. The Puzzle component is added to the
 * root last, once all template cells are collected.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Game.Scripts.GameLogic;
using Assets.Game.Scripts.PuzzleSystem;
using Assets.Game.Scripts.Visual;
using UnityEngine;
using static Host.Loader;

namespace Host
{
    /// <summary>
    /// Reads the puzzles of a folder (one text file each, and map.txt) and turns each into the prefab Unity would load:
    /// a Puzzle with its template cells and its gameplay objects as children placed on their cells.
    /// </summary>
    internal sealed class PuzzleLoader
    {
        public readonly List<PuzzleData> Puzzles;
        public readonly MapData Map;

        public PuzzleLoader(string folder)
        {
            Map = MapData.Read(Path.Combine(folder, "map.txt"));
            // Every .txt except map.txt is parsed here, so one malformed puzzle file throws before
            // any lookup.
            var all = Directory.GetFiles(folder, "*.txt").Where(f => Path.GetFileName(f) != "map.txt").Select(PuzzleData.Read).ToList();
            // Puzzles follows the map's node order and drops files no node names; if two files
            // share an id, the first one found is used.
            Puzzles = Map.Nodes.Select(node => all.Find(p => p.Id == node.Id) ?? throw new FileNotFoundException($"no puzzle file with id {node.Id}")).ToList();
        }

        /// <summary>
        /// Returns null when no puzzle has the id.
        /// </summary>
        public PuzzleData Find(long id) => Puzzles.Find(p => p.Id == id);

        /// <summary>
        /// Built from Name, so a "name" line in the file changes the asset path.
        /// </summary>
        public static string AssetPath(PuzzleData puzzle) => "Puzzles/" + puzzle.Name;

        /// <summary>
        /// Template cells are the walls (Puzzle.CreateGrid gives them isWall); the cells between them are floor.
        /// Row r of the text is grid row (Rows - 1 - r): the text's top is the grid's top.
        /// </summary>
        public GameObject BuildPrefab(PuzzleData data, Prefabs prefabs, BackgroundPatternSetup background)
        {
            var root = Prefab("Puzzle " + data.Name);
            var templateCells = new List<TemplateCell>();
            for (var r = 0; r < data.Rows; r++)
            {
                for (var c = 0; c < data.Columns; c++)
                {
                    var cell = (c, r);
                    // Flips the row: with 5 rows, text row 0 is placed at y 4 and text row 4 at y
                    // 0.
                    var position = new Vector3(c, data.Rows - 1 - r, 0f);
                    var symbol = data.At(c, r);
                    GameObject go = null;
                    switch (symbol)
                    {
                        case '#':
                        case ' ':
                            // Blanks left by padding count as walls just like '#', and they get
                            // the same flipped y as objects.
                            templateCells.Add(new TemplateCell(c, data.Rows - 1 - r));
                            break;
                        case '.':
                            break;
                        case 'S':
                            go = Object.Instantiate(prefabs.Sticky, root.transform);
                            break;
                        case 'C':
                            go = Object.Instantiate(prefabs.Cherry, root.transform);
                            // A cherry with no "cherry" line makes Find return a default tuple
                            // whose Targets is null, so it falls back to an empty list.
                            var targets = data.Cherries.Find(entry => entry.Cell == cell).Targets ?? new List<(int C, int R)>();
                            // Each target becomes a new empty object under the root, placed at the
                            // target cell with the same row flip.
                            Set(go.GetComponent<Cherry>(), "_targetPositions", targets.Select(target =>
                                Go("CherryTarget", root.transform, new Vector3(target.C, data.Rows - 1 - target.R, 0f)).transform));
                            break;
                        case 's':
                            // A seed cell needs a "seed" line naming a tile symbol; otherwise the
                            // dictionary lookup throws.
                            var seedTile = prefabs.Tiles[data.SeedTiles[cell]];
                            go = Object.Instantiate(prefabs.Seed, root.transform);
                            go.tag = seedTile.tag;
                            Set(go.GetComponent<BabySeed>(), "_target", seedTile, "_mainColor", seedTile.MainColor);
                            break;
                        case 'I':
                            go = Object.Instantiate(prefabs.Ice, root.transform);
                            // An ice block without an "ice" line is left with no tile inside.
                            if (data.IceTiles.TryGetValue(cell, out var frozen))
                            {
                                Set(go.GetComponent<IceBlock>(), "_puzzleTile", prefabs.Tiles[frozen]);
                            }
                            break;
                        case '~':
                            go = Object.Instantiate(prefabs.Lava, root.transform);
                            break;
                        case 'o':
                            go = Object.Instantiate(prefabs.Trigger, root.transform);
                            break;
                        case '*':
                            go = Object.Instantiate(prefabs.Goal, root.transform);
                            break;
                        case '^':
                        case 'v':
                        case '<':
                        case '>':
                            go = Object.Instantiate(prefabs.Gravity, root.transform);
                            // The arrow character picks the gravity direction: '^' up, 'v' down,
                            // '<' left, '>' right.
                            Set(go.GetComponent<GravityEffect>(), "_direction", symbol == '^' ? Vector2.up : symbol == 'v' ? Vector2.down : symbol == '<' ? Vector2.left : Vector2.right);
                            break;
                        default:
                            // Any other character must be a key of prefabs.Tiles, or loading stops
                            // with a FormatException.
                            go = Object.Instantiate((prefabs.Tiles.TryGetValue(symbol, out var tile) ? tile : throw new System.FormatException(
                                $"puzzle {data.Name}: no piece is written '{symbol}' (README, The puzzle files)")).gameObject, root.transform);
                            break;
                    }
                    // Only '#', ' ' and '.' leave go null, so cluster ids given for those cells
                    // are ignored.
                    if (go == null)
                    {
                        continue;
                    }
                    // The name keeps the text's column and row, not the flipped y; for example
                    // "Sticky 3,0".
                    go.name = $"{go.name.Replace("(Clone)", string.Empty)} {c},{r}";
                    go.transform.localPosition = position;
                    if (data.ClusterIds.TryGetValue(cell, out var clusterId))
                    {
                        Set(go.GetComponent<GameplayObject>(), "_clusterId", clusterId);
                    }
                }
            }
            // The shadows material is a new one for each puzzle, named after it.
            Add<Puzzle>(root, "_id", data.Id, "_templateCells", templateCells, "_backgroundPatternSetup", background,
                "_shadowsMaterial", new Material(Shader.Find("Sprites/Default")) { name = "Shadows " + data.Name });
            return root;
        }
    }
}
