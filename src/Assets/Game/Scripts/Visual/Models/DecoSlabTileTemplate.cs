/*
 * Serialized configuration for slab tiles, with no behaviour of its own. It holds the shared grass
 * setup, gradients for surface, slit and ground colours, and the surface prefabs, slit surface and
 * ground objects.
 */
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Game.Scripts.Visual.Models
{
    [DisallowMultipleComponent]
    public class DecoSlabTileTemplate : MonoBehaviour
    {
        [SerializeField]
        private DecoGrassTileSetup _setup = null;
        [SerializeField]
        Gradient _surfaceColor;
        [SerializeField]
        Gradient _slitColor;
        [SerializeField]
        Gradient _groundColor;

        [SerializeField]
        GameObject[] _surfaces = null;
        [SerializeField]
        GameObject _slitSurface = null;
        [SerializeField]
        GameObject _ground = null;
    }
}
