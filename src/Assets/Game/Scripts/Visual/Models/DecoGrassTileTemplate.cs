/*
 * Serialized configuration for grass tile visuals, with no behaviour of its own. It holds a
 * DecoGrassTileSetup reference, noise and subdivision parameters, prefab arrays for leaves on each
 * side, flowers in four colours, ground sprouts and stones, plus the surface and ground base
 * objects.
 */
using UnityEngine;
using Rand = UnityEngine.Random;
using Object = UnityEngine.Object;
using System;

namespace Assets.Game.Scripts.Visual.Models
{
    [DisallowMultipleComponent]
    public class DecoGrassTileTemplate : MonoBehaviour
    {
        /// <summary>
        /// Same asset type that supplies gradients, ambient tint and wind for grass tiles.
        /// </summary>
        [SerializeField]
        private DecoGrassTileSetup _setup = null;

        [Header("Grass Leafs")]
        [SerializeField]
        float _offsetScale = 1;
        [SerializeField]
        float _perlinNoiseValueThreshold = 0.2f;
        [SerializeField]
        float _perlinNoiseScale = 0.2f;
        [SerializeField]
        int _numberOfSubdivisions = 4;

        [SerializeField]
        GameObject[] _topBig = null;
        [SerializeField]
        GameObject[] _topSmall = null;
        [SerializeField]
        GameObject[] _bottom = null;
        [SerializeField]
        GameObject[] _left = null;
        [SerializeField]
        GameObject[] _right = null;

        [Header("Flowers")]
        [SerializeField]
        private GameObject[] _yellow;
        [SerializeField]
        private GameObject[] _blue;
        [SerializeField]
        private GameObject[] _red;
        [SerializeField]
        private GameObject[] _white;
        [SerializeField]
        private float _initialMaxRotation;

        [Header("Ground")]
        [SerializeField]
        Vector2 _range;
        [SerializeField]
        GameObject[] _grassSprouts = null;
        [SerializeField]
        GameObject[] _smallStones = null;

        [Header("Base")]
        [SerializeField]
        GameObject _surface = null;
        [SerializeField]
        GameObject _ground = null;
    }
}
