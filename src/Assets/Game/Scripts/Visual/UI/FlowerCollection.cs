/*
 * Asset mapping a puzzle tile id to its flower sprites, found by a linear search.
 */
using System;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.UI
{
    /// <summary>
    /// The flowers (big, small) a solved map spot shows for each puzzle tile colour.
    /// </summary>
    [CreateAssetMenu(fileName = "FlowerCollection", menuName = "Collections/Flower Collection", order = 1)]
    public class FlowerCollection : ScriptableObject
    {
        [Serializable]
        public class Entry
        {
            public long PuzzleTileId;
            public Sprite[] Flowers;
        }

        [SerializeField] private Entry[] _entries;

        public Sprite[] Get(long puzzleTileId)
        {
            // The first entry with the id wins, so a later duplicate is never reached. An unknown
            // id returns null, which callers must handle.
            for (int i = 0; i < _entries.Length; i++)
            {
                if (_entries[i].PuzzleTileId == puzzleTileId)
                {
                    return _entries[i].Flowers;
                }
            }

            return null;
        }
    }
}
