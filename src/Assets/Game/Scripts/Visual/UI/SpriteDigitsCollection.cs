/*
 * Holds one sprite per decimal digit, assigned in the inspector. The indexer returns the sprite
 * for 0 to 9 and null for any other index, so callers must handle a missing digit.
 */
using UnityEngine;

namespace Assets.Game.Scripts.Visual.UI
{
    [CreateAssetMenu(fileName = "SpriteDigitsCollection", menuName = "Collections/Sprite Digits Collection",
        order = 1)]
    public class SpriteDigitsCollection : ScriptableObject
    {
        [SerializeField] private Sprite _0;
        [SerializeField] private Sprite _1;
        [SerializeField] private Sprite _2;
        [SerializeField] private Sprite _3;
        [SerializeField] private Sprite _4;
        [SerializeField] private Sprite _5;
        [SerializeField] private Sprite _6;
        [SerializeField] private Sprite _7;
        [SerializeField] private Sprite _8;
        [SerializeField] private Sprite _9;

        public Sprite this[int idx]
        {
            get
            {
                if (idx < 0 || idx > 9) return null;

                // Values outside 0 to 9 are already rejected, so the default case is reached only
                // for 9.
                switch (idx)
                {
                    case 0: return _0;
                    case 1: return _1;
                    case 2: return _2;
                    case 3: return _3;
                    case 4: return _4;
                    case 5: return _5;
                    case 6: return _6;
                    case 7: return _7;
                    case 8: return _8;
                    default: return _9;
                }
            }
        }
    }
}
