/*
 * Reads one puzzle text file line by line into public fields that the loader reads later. Outside
 * the grid, the first word of each line picks what the rest of the line sets, and blank lines and
 * lines starting with "#" are skipped. A "grid" line switches to collecting raw rows until the
 * next blank line. After the whole file is read, every row is padded with spaces to the width of
 * the widest row, so the grid is rectangular. Cell coordinates come in as "column,row" and are
 * kept as (column, row) tuples that index the grid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Assets.Game.Scripts.Data;

namespace Host
{
    /// <summary>
    /// One puzzle text file: a grid of characters and a line or two for what a grid can't hold.
    /// Cells are given as "column,row" of the grid, counted from its top left corner.
    /// </summary>
    internal sealed class PuzzleData
    {
        public long Id;
        public string Name;
        public string Area;
        public string[] Grid;
        /// <summary>
        /// Each entry pairs a cherry's cell with the target cells listed after it on its line; the
        /// word right after the cherry's cell is not read.
        /// </summary>
        public readonly List<((int C, int R) Cell, List<(int C, int R)> Targets)> Cherries = new List<((int, int), List<(int, int)>)>();
        /// <summary>
        /// Keyed by cell, so a later "seed" line for the same cell replaces the earlier one; the
        /// same holds for IceTiles and ClusterIds.
        /// </summary>
        public readonly Dictionary<(int C, int R), char> SeedTiles = new Dictionary<(int, int), char>();
        public readonly Dictionary<(int C, int R), char> IceTiles = new Dictionary<(int, int), char>();
        public readonly Dictionary<(int C, int R), int> ClusterIds = new Dictionary<(int, int), int>();
        public readonly List<HintsList.InputDirection> Hints = new List<HintsList.InputDirection>();

        public int Rows => Grid.Length;
        /// <summary>
        /// Reads the first row, which is valid because Read pads every row to the same width; an
        /// empty grid makes this throw.
        /// </summary>
        public int Columns => Grid[0].Length;

        /// <summary>
        /// Takes the column first but indexes the row first, matching the "column,row" order of the
        /// file.
        /// </summary>
        public char At(int c, int r) => Grid[r][c];

        public static PuzzleData Read(string path)
        {
            // The file name is only a default; a "name" line replaces it.
            var data = new PuzzleData { Name = Path.GetFileNameWithoutExtension(path) };
            var grid = new List<string>();
            var inGrid = false;
            foreach (var raw in File.ReadAllLines(path))
            {
                // Only trailing spaces are trimmed, so a grid row keeps its leading spaces as
                // cells.
                var line = raw.TrimEnd();
                if (inGrid)
                {
                    // A blank line closes the grid; a later "grid" line appends more rows to the
                    // same list.
                    if (line.Length == 0)
                    {
                        inGrid = false;
                    }
                    else
                    {
                        grid.Add(line);
                    }
                    continue;
                }
                // Inside the grid this check never runs, so a row starting with "#" is kept as a
                // row of cells.
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // The rest of the line after the first word keeps inner spaces, so names and areas
                // may have several words.
                var rest = line.Substring(words[0].Length).Trim();
                switch (words[0])
                {
                    case "id":
                        data.Id = long.Parse(words[1]);
                        break;
                    case "name":
                        data.Name = rest;
                        break;
                    case "area":
                        data.Area = rest;
                        break;
                    case "grid":
                        inGrid = true;
                        break;
                    case "hints":
                        for (var i = 1; i < words.Length; i++)
                        {
                            data.Hints.Add(Direction(words[i]));
                        }
                        break;
                    case "cherry":
                        var targets = new List<(int, int)>();
                        for (var i = 3; i < words.Length; i++)
                        {
                            targets.Add(Cell(words[i]));
                        }
                        data.Cherries.Add((Cell(words[1]), targets));
                        break;
                    case "seed":
                        data.SeedTiles[Cell(words[1])] = words[2][0];
                        break;
                    case "ice":
                        data.IceTiles[Cell(words[1])] = words[2][0];
                        break;
                    case "cluster":
                        // The first word is the id, and every cell after it gets that id; for
                        // example "cluster 2 1,1 2,1" maps (1,1) and (2,1) to 2.
                        for (var i = 2; i < words.Length; i++)
                        {
                            data.ClusterIds[Cell(words[i])] = int.Parse(words[1]);
                        }
                        break;
                    default:
                        throw new FormatException($"{path}: unknown line \"{line}\"");
                }
            }
            // Finds the widest row; for example rows "###" and "#" become "###" and "#  ".
            var width = 0;
            grid.ForEach(row => width = Math.Max(width, row.Length));
            data.Grid = grid.ConvertAll(row => row.PadRight(width)).ToArray();
            return data;
        }

        /// <summary>
        /// Only the first letter counts, in any case, so "up", "U" and "Upward" all give Up.
        /// </summary>
        public static HintsList.InputDirection Direction(string word) => char.ToLowerInvariant(word[0]) switch
        {
            'u' => HintsList.InputDirection.Up,
            'd' => HintsList.InputDirection.Down,
            'l' => HintsList.InputDirection.Left,
            'r' => HintsList.InputDirection.Right,
            _ => throw new FormatException("not a direction: " + word),
        };

        private static (int, int) Cell(string word)
        {
            // The word is split on commas only, so "3,4" gives (3, 4), and any part after the
            // second is ignored.
            var parts = word.Split(',');
            return (int.Parse(parts[0]), int.Parse(parts[1]));
        }
    }
}
