/*
 * Serialized configuration for lava tiles, with no behaviour of its own. It holds gradients for
 * bright, base and solidified lava, detail prefabs, lava surface and ground objects, and particle
 * emit range and delays. These carry the same names as the hidden particle fields on DecoLavaTile.
 */
using UnityEngine;

using Rand = UnityEngine.Random;
using Assets.Utilities.Types.Extensions;

namespace Assets.Game.Scripts.Visual.Models
{
    public class DecoLavaTileTemplate : MonoBehaviour
    {
        /// <summary>
        /// Shares the grass setup asset type.
        /// </summary>
        [SerializeField]
        DecoGrassTileSetup _setup = null;

        [SerializeField]
        Gradient _brightLavaColor = null;
        [SerializeField]
        Gradient _brightSolidLavaColor = null;
        [SerializeField]
        Gradient _baseLavaColor = null;
        [SerializeField]
        Gradient _baseSolidLavaColor = null;
        [SerializeField]
        Gradient _solidLavaColor = null;

        [SerializeField]
        GameObject[] _details = null;

        [SerializeField]
        GameObject _lavaSurface = null;
        [SerializeField]
        GameObject _ground = null;

        [SerializeField]
        Vector2 _particleEmitRange = Vector2.zero;
        [SerializeField]
        float _minParticleEmitDelay = 0;
        [SerializeField]
        float _maxParticleEmitDelay = 0;
    }
}
