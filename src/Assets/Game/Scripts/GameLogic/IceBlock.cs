using System.Collections.Generic;
using Assets.Game.Scripts.Visual.Effects;
using UnityEngine;

namespace Assets.Game.Scripts.GameLogic
{
    /// <summary>
    /// Obstacle that may hold a frozen puzzle tile; lava melts it and frees the tile on the lava's cell.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class IceBlock : Obstacle, IVaporizable
    {
        private static readonly List<IceBlock> ActiveIceBlocks = new List<IceBlock>(16);

        [SerializeField] private PuzzleTile _puzzleTile;

        /// <summary>
        /// True while an active ice block still holds a puzzle tile: the puzzle is not finished then.
        /// </summary>
        public static bool HasIceBlocksWithPuzzleTiles
        {
            get
            {
                for (var i = 0; i < ActiveIceBlocks.Count; i++)
                {
                    if (ActiveIceBlocks[i].HasPuzzleTileToSpawn)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public bool HasPuzzleTileToSpawn => _puzzleTile != null;
        public long IdOfPuzzleTileToSpawn => _puzzleTile != null ? _puzzleTile.Id : 0;

        public void Vaporize()
        {
            if (Quitting)
            {
                return;
            }

            EffectsCollection.Instance.PlayIceVaporizeEffect(transform.position);
            if (HasPuzzleTileToSpawn && Cell != null)
            {
                var tile = GameplayFrame.Instance.SpawnableManager.SpawnPuzzleTile(_puzzleTile, Cell);
                if (tile != null)
                {
                    EffectsCollection.Instance.PlayPuzzleTileAppearEffect(tile.transform.position, tile.MainColor);
                }
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            ActiveIceBlocks.Add(this);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            ActiveIceBlocks.Remove(this);
        }
    }
}
