/*
 * Asset holding the ice block border sprites and a colour palette. A cluster's colour is picked by
 * its id.
 */
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Models
{
    /// <summary>
    /// The border pieces of the ice blocks and the palette their clusters are coloured with.
    /// </summary>
    [CreateAssetMenu(fileName = "IceBlockModelSetup", menuName = "Visual/Ice Block Model Setup", order = 1)]
    public class IceBlockModelSetup : ScriptableObject
    {
        [SerializeField] private Sprite _short;
        [SerializeField] private Sprite _long;
        [SerializeField] private Sprite _straight;
        [SerializeField] private Sprite _inner;
        [SerializeField] private Sprite _outer;
        [SerializeField] private Color[] _colors = { Color.white };

        public Sprite Short => _short;
        public Sprite Long => _long;
        public Sprite Straight => _straight;
        public Sprite Inner => _inner;
        public Sprite Outer => _outer;

        public Color GetColor(int clusterId)
        {
            // Mod reduces the id by the palette length, so ids past the palette reuse colours. For
            // example, id 5 with 3 colours takes the third colour.
            return _colors[clusterId.Mod(_colors.Length)];
        }
    }
}
