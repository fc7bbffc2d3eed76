/*
 * Models one grid square with fixed indices, position and wall flag, a settable occupant and
 * property list, and neighbour lookups handed to a shared grid accessor; a small id-and-count pair
 * follows.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Game.Scripts.PuzzleSystem
{
    public class Cell
    {
        public readonly Vector3 Position;
        public readonly int I;
        public readonly int J;

        public bool IsWall => _isWall;
        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, a non-wall cell is blocked only by an occupant
        /// that cannot move; an empty cell is free.
        /// </summary>
        public bool IsBlocked => _isWall || Occupant != null && !Occupant.IsMovable;

        public ICellOccupant Occupant;
        public IList<ICellProperty> Properties;

        private readonly IGridAccessor _accessor;
        private readonly bool _isWall;

        /// <summary>
        /// Neighbours are asked of the accessor on every access, never stored.
        /// </summary>
        public Cell Right => _accessor.Right(this);
        public Cell Left => _accessor.Left(this);
        public Cell Up => _accessor.Up(this);
        public Cell Down => _accessor.Down(this);

        public Cell(IGridAccessor accessor, ref Vector3 position, int i, int j, bool isWall)
        {
            _accessor = accessor;
            Position = position;
            I = i;
            J = j;
            _isWall = isWall;
        }

        public float ToZOffset()
        {
            return I * 0.001f + J + 5f;
        }

        public override string ToString()
        {
            return "cell (i: " + I + "; j: " + J + ")";
        }
    }
    
    public class IdCountPair
    {
        public readonly long Id;
        public int Count;

        public IdCountPair(long id)
        {
            Id = id;
            Count = 0;
        }
    }
}
