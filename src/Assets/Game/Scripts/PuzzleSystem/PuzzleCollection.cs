/*
 * ScriptableObject asset listing puzzle entries by id, name and asset path, with lookups of the
 * asset path by index or by id and a compacted list of the non-zero ids.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Game.Scripts.PuzzleSystem
{
    /// <summary>
    /// List of puzzle asset paths used to load puzzle assets.
    /// </summary>
    [CreateAssetMenu(menuName = "Puzzle/Puzzle Collection", order = 1)]
    public class PuzzleCollection : ScriptableObject
    {
        /// <summary>
        /// One serialized puzzle entry.
        /// </summary>
        [Serializable]
        public struct PuzzlePath
        {
            public Int64 Id;
            public string Name;
            public string AssetPath;
        }

        [SerializeField] private PuzzlePath[] _puzzlePaths;
        [SerializeField] private string _path;
        [SerializeField] private Int64 _updateTimeStamp;

        /// <summary>
        /// Compacts the non-zero ids in order. Example: ids [5,0,7] fill the array as [5,7,0], and
        /// the first two are copied to give [5,7]. All-zero ids give null, and an empty collection
        /// gives an empty array.
        /// </summary>
        public Int64[] Ids
        {
            get
            {
                var numberOfDefaultIds = 0;
                var ids = new Int64[_puzzlePaths.Length];
                for (int i = 0, n = _puzzlePaths.Length; i < n; i++)
                {
                    if (_puzzlePaths[i].Id == 0L)
                        ++numberOfDefaultIds;
                    else
                        ids[i - numberOfDefaultIds] = _puzzlePaths[i].Id;
                }

                if (numberOfDefaultIds == 0)
                    return ids;
                if (numberOfDefaultIds == ids.Length)
                    return null;
                var newIds = new Int64[ids.Length - numberOfDefaultIds];
                Array.Copy(ids, newIds, newIds.Length);
                return newIds;
            }
        }

        public int PuzzlesCount => _puzzlePaths.Length;
        public Int64 UpdateTimeStamp => _updateTimeStamp;

        /// <summary>
        /// idx is unsigned, so only the upper bound is checked. Returns null when idx is out of
        /// range or the entry's path is empty.
        /// </summary>
        public string AssetPathByIdx(uint idx)
        {
            if (idx < _puzzlePaths.Length && string.IsNullOrEmpty(_puzzlePaths[idx].AssetPath) == false)
            {
                return _puzzlePaths[idx].AssetPath;
            }

            return null;
        }

        /// <summary>
        /// The first entry with a matching id decides; if its path is empty, the result is null
        /// without searching the remaining entries.
        /// </summary>
        public string AssetPathById(Int64 id)
        {
            for (uint i = 0; i < _puzzlePaths.Length; i++)
            {
                if (_puzzlePaths[i].Id == id)
                {
                    var assetPath = _puzzlePaths[i].AssetPath;
                    if (string.IsNullOrEmpty(assetPath) == false)
                    {
                        return assetPath;
                    }

                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// True for any index in range, even when that entry's path is empty.
        /// </summary>
        public bool HasPuzzleWithIdx(uint idx)
        {
            return idx < _puzzlePaths.Length;
        }
    }
}
