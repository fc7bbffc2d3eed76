/*
 * Something held in a grid cell: its component, its cell, and whether it can move.
 */
using UnityEngine;

namespace Assets.Game.Scripts.PuzzleSystem
{
    public interface ICellOccupant
    {
        MonoBehaviour Behaviour { get; }
        Cell Cell { get; set; }
        bool IsMovable { get; }
    }
}
