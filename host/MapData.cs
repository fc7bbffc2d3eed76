/*
 * Reads a map description into node objects and three kinds of puzzle ids: the start, the final
 * puzzle and the bonus list. Read takes the file line by line and chooses what to do by the first
 * word. A node line is scanned left to right: order and at each consume the following word, while
 * required, next and dependency switch where later numbers go. A line it cannot place throws
 * FormatException naming the path and the line.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Host
{
    /// <summary>
    /// map.txt: the map's nodes by puzzle id ("node ID order N at X,Y [required IDS] [next IDS] [dependency IDS]"),
    /// the start, the final puzzle and the bonus puzzles ("bonus IDS").
    /// </summary>
    internal sealed class MapData
    {
        /// <summary>
        /// One map spot; Id is a puzzle id, and the three lists hold other puzzle ids.
        /// </summary>
        public sealed class Node
        {
            public long Id;
            public int Order;
            public float X;
            public float Y;
            public readonly List<long> Required = new List<long>();
            public readonly List<long> Next = new List<long>();
            public readonly List<long> Dependency = new List<long>();
        }

        /// <summary>
        /// Start and Final stay 0 when the file has no start or final line; a repeated line keeps
        /// its last value.
        /// </summary>
        public long Start;
        public long Final;
        public readonly List<long> Bonus = new List<long>();
        public readonly List<Node> Nodes = new List<Node>();

        /// <summary>
        /// Returns -1 for an unknown id, and the first match when an id appears twice.
        /// </summary>
        public int IndexOf(long id) => Nodes.FindIndex(node => node.Id == id);

        public static MapData Read(string path)
        {
            var map = new MapData();
            foreach (var raw in File.ReadAllLines(path))
            {
                // Only the space character separates words, and runs of spaces are collapsed; a
                // tab is not a separator.
                var words = raw.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // Blank lines and lines whose first word starts with # are skipped.
                if (words.Length == 0 || words[0].StartsWith("#"))
                {
                    continue;
                }
                switch (words[0])
                {
                    case "start":
                        // A start or final line with no id throws IndexOutOfRangeException.
                        map.Start = long.Parse(words[1]);
                        break;
                    case "final":
                        map.Final = long.Parse(words[1]);
                        break;
                    case "bonus":
                        for (var i = 1; i < words.Length; i++)
                        {
                            map.Bonus.Add(long.Parse(words[i]));
                        }
                        break;
                    case "node":
                        // Every node line adds a new node; a duplicate id gives a second node
                        // rather than replacing the first.
                        var node = new Node { Id = long.Parse(words[1]) };
                        // list is the current target for bare numbers. For example, "node 5 order
                        // 2 at 1.5,-3 next 6 7 required 4" gives Order 2, X 1.5, Y -3, Next [6, 7]
                        // and Required [4].
                        List<long> list = null;
                        for (var i = 2; i < words.Length; i++)
                        {
                            switch (words[i])
                            {
                                case "order":
                                    // ++i consumes the value word, so the loop goes on after it.
                                    node.Order = int.Parse(words[++i]);
                                    break;
                                case "at":
                                    // The point must be written as one X,Y word with no spaces,
                                    // using a dot for decimals.
                                    var xy = words[++i].Split(',');
                                    node.X = float.Parse(xy[0], System.Globalization.CultureInfo.InvariantCulture);
                                    node.Y = float.Parse(xy[1], System.Globalization.CultureInfo.InvariantCulture);
                                    break;
                                case "required":
                                    list = node.Required;
                                    break;
                                case "next":
                                    list = node.Next;
                                    break;
                                case "dependency":
                                    list = node.Dependency;
                                    break;
                                // A number before any list keyword throws.
                                default:
                                    (list ?? throw new FormatException($"{path}: \"{raw}\"")).Add(long.Parse(words[i]));
                                    break;
                            }
                        }
                        map.Nodes.Add(node);
                        break;
                    default:
                        // Unknown first words are errors, not skipped.
                        throw new FormatException($"{path}: unknown line \"{raw}\"");
                }
            }
            return map;
        }
    }
}
