/*
 * Stores a puzzle's hint moves packed four to a byte, two bits each, and decodes one move by its
 * index.
 */
using System;
using UnityEngine;

namespace Assets.Game.Scripts.Data
{
    [CreateAssetMenu(fileName = "HintsList", menuName = "Hints/Hints List")]
    public class HintsList : ScriptableObject
    {
        public long PuzzleId => _puzzleId;
        

        public InputDirection Get(int idx)
        {
            // An index outside the stored count returns Undefined without reading the array.
            if (idx < 0 || idx >= _inputsCount)
            {
                return InputDirection.Undefined;
            }
            
            // Example: idx 5 gives byte 1 and shift 1, so it reads bits 2–3 of _inputs[1]; the
            // lowest two bits of each byte hold its first move.
            int baseIdx = Mathf.FloorToInt(idx / 4f);
            int shiftIdx = idx % 4;
            var val = _inputs[baseIdx];
            return (InputDirection) ((val >> 2 * shiftIdx) & 0b_11);
        }

        
        [Serializable]
        public enum InputDirection
        {
            /// <summary>
            /// Values 0 to 3 match the two-bit codes that Get extracts, and the mask never yields
            /// Undefined.
            /// </summary>
            Up, Right, Down, Left,
            Undefined
        }
        
        
        // Data Members:
        // -------------
        [SerializeField, HideInInspector] private long _puzzleId;
        [SerializeField, HideInInspector] private byte[] _inputs;
        /// <summary>
        /// Being a byte, the count allows at most 255 moves.
        /// </summary>
        [SerializeField, HideInInspector] private byte _inputsCount;
    }
}
