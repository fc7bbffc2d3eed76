/*
 * Animates a torch's light and flame from one Perlin noise value per frame and emits a single
 * particle at random intervals. Every torch shares one pooled particle system, which the first
 * torch to wake fetches. Before each emission, a torch moves that shared system to its own
 * particle root.
 */
using System;
using Assets.Utilities.Pool;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Models
{
    public class TorchModel : MonoBehaviour
    {
        [Header("Light")]
        [SerializeField]
        private SpriteRenderer _light;
        [SerializeField]
        [Min(1.0f)]
        private float _maxLightScaleSize;
        [SerializeField]
        [Min(0)]
        private float _lightAnimationSpeed;

        [Header("Flame")]
        [SerializeField]
        private SpriteRenderer _flame;
        [SerializeField]
        private Color _lighterColor = Color.white;
        [SerializeField]
        private Color _darkerColor = Color.white;
        [SerializeField]
        private Vector2 _aScale = Vector2.one;
        [SerializeField]
        private Vector2 _bScale = Vector2.one;
        [SerializeField]
        private float _riseHeight = 3.0f;

        [Header("Particles")]
        [SerializeField]
        private string _particleName;
        [SerializeField]
        private Transform _particlesRoot;

        /// <summary>
        /// Static, so all torches share the one system taken from the pool by name.
        /// </summary>
        private static ParticleSystem _particles;

        private Vector3 _posOffset;
        private float _spawnNextParticleIn;

        private void Awake()
        {
            if (_particles == null)
                _particles = PoolManager.Instance[_particleName].Get(true).GetComponent<ParticleSystem>();

            _posOffset = _flame.transform.localPosition;
        }

        private void OnEnable()
        {
            _spawnNextParticleIn = UnityEngine.Random.Range(0.2f, 1.5f);
        }

        private void Update()
        {
            // Adding the world position to time offsets the noise, so torches in different places
            // flicker out of step; this one value drives colour, light scale, flame scale and
            // flame rise together.
            var lerp = Mathf.PerlinNoise((Time.time + transform.position.x + transform.position.y) * _lightAnimationSpeed, 0.0f);
            _light.color = Color.Lerp(_darkerColor, _lighterColor, lerp);
            var lightScale = Mathf.Lerp(1.0f, _maxLightScaleSize, lerp);
            _light.transform.localScale = new Vector3(lightScale, lightScale, 1.0f);

            _flame.transform.localScale = Vector3.Lerp(_aScale, _bScale, lerp);
            _flame.transform.localPosition = new Vector3(_posOffset.x, _posOffset.y + lerp * _riseHeight, _posOffset.z);

            _spawnNextParticleIn -= Time.deltaTime;
            // Emits one particle, then picks a new wait of 0.2 to 1.5 seconds; OnEnable sets the
            // first wait the same way.
            if (_spawnNextParticleIn <= 0.0f)
            {
                _particles.transform.position = _particlesRoot.position;
                _particles.Emit(1);
                _spawnNextParticleIn = UnityEngine.Random.Range(0.2f, 1.5f);
            }
        }
    }
}
