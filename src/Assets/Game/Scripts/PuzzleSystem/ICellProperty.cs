/*
 * Property attached to a cell: its component, its cell, and an added-to-cell hook.
 */
using UnityEngine;

namespace Assets.Game.Scripts.PuzzleSystem
{
    public interface ICellProperty
    {
        MonoBehaviour Behaviour { get; }
        Cell Cell { get; set; }

        void OnAddedToACell();
    }
}
