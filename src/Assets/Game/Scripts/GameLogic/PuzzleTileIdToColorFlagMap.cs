using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Game.Scripts.GameLogic
{
    /// <summary>
    /// Colour bit of each puzzle tile id (Resources asset "Settings/PuzzleTileIdToColorFlagMap").
    /// </summary>
    [CreateAssetMenu(fileName = "PuzzleTileIdToColorFlagMap", menuName = "Puzzle/Puzzle Tile Id To Color Flag Map")]
    public class PuzzleTileIdToColorFlagMap : ScriptableObject
    {
        private const string ResourcePath = "Settings/PuzzleTileIdToColorFlagMap";

        [SerializeField] private Entry[] _entries = Array.Empty<Entry>();

        private static PuzzleTileIdToColorFlagMap _instance;

        public static PuzzleTileIdToColorFlagMap Instance =>
            _instance != null ? _instance : _instance = Resources.Load<PuzzleTileIdToColorFlagMap>(ResourcePath);

        /// <summary>
        /// All colour bits together.
        /// </summary>
        public byte ColorFlagSum
        {
            get
            {
                byte sum = 0;
                for (var i = 0; i < _entries.Length; i++)
                {
                    sum |= _entries[i].Flag;
                }

                return sum;
            }
        }

        /// <summary>
        /// The colour bits of the given tiles; false if one of their ids has no entry.
        /// </summary>
        public bool ToCombinedFlags(IEnumerable<PuzzleTile> puzzleTiles, out byte flags)
        {
            flags = 0;
            foreach (var puzzleTile in puzzleTiles)
            {
                var idx = Array.FindIndex(_entries, entry => entry.PuzzleTileId == puzzleTile.Id);
                if (idx < 0)
                {
                    return false;
                }

                flags |= _entries[idx].Flag;
            }

            return true;
        }

        /// <summary>
        /// Adds the ids whose colour bit is set in the flags (creates the list if needed).
        /// </summary>
        public void ToPuzzleTileIds(byte flags, ref IList<long> puzzleTileIds)
        {
            puzzleTileIds ??= new List<long>(_entries.Length);
            for (var i = 0; i < _entries.Length; i++)
            {
                var entry = _entries[i];
                if ((flags & entry.Flag) != 0 && !puzzleTileIds.Contains(entry.PuzzleTileId))
                {
                    puzzleTileIds.Add(entry.PuzzleTileId);
                }
            }
        }

        [Serializable]
        private struct Entry
        {
            public long PuzzleTileId;
            public byte Flag;
        }
    }
}
