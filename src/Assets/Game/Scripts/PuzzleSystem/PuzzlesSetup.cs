/*
 * Asset that stores puzzle cell dimensions. Min keeps each value at 0.0001 or above in the
 * Inspector, and CellSize packs both values into a Vector2.
 */
using UnityEngine;

namespace Assets.Game.Scripts.PuzzleSystem
{
    [CreateAssetMenu(menuName = "Puzzle/Puzzle Setup", fileName = "New Puzzle Setup", order = 1)]
    public class PuzzlesSetup : ScriptableObject
    {
        [SerializeField, Min(.0001f)] private float _cellWidth = 1f;
        [SerializeField, Min(.0001f)] private float _cellHeight = 1f;

        public float CellWidth => _cellWidth;
        public float CellHeight => _cellHeight;
        public Vector2 CellSize => new (_cellWidth, _cellHeight);
    }
}
