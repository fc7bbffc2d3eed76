using UnityEngine;

namespace Assets.Game.Scripts.PuzzleSystem
{
    public sealed partial class Puzzle
    {
        private CheckableCell[,] _grid;

        /// <summary>
        /// Grid cell with a mark that keeps the flood fills from visiting it twice.
        /// </summary>
        private sealed class CheckableCell : Cell
        {
            public bool Check;

            public CheckableCell(IGridAccessor accessor, ref Vector3 position, int i, int j, bool isWall)
                : base(accessor, ref position, i, j, isWall)
            {
            }
        }
    }
}
