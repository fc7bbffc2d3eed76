using Assets.Game.Scripts.PuzzleSystem;
using UnityEngine;

namespace Assets.Game.Scripts.GameLogic
{
    /// <summary>
    /// Cell property (added by Puzzle.AddProperty) that keeps the tiles of one id from combining on its cell.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class CombinationBlocker : GameplayObject, ICellProperty
    {
        private long _blockedId;

        public MonoBehaviour Behaviour => this;
        public Cell Cell { get; set; }

        /// <summary>
        /// Blocks the id of the tile on the cell when the blocker was added; any id if the cell was empty.
        /// </summary>
        public bool IsBlocked(long puzzleTileId)
        {
            return _blockedId == 0 || _blockedId == puzzleTileId;
        }

        public void OnAddedToACell()
        {
            _blockedId = Cell.Occupant is PuzzleTile tile ? tile.Id : 0;
        }

        public override void CreateSnapshot(ref IEntityStateSnapshot snapshot)
        {
            // Added at runtime, so it is not part of the puzzle's snapshot: Puzzle.RemoveProperty undoes it.
            snapshot = null;
        }
    }
}
