/*
 * Drifts a fixed pool of sprite particles around this object, in the style of airborne snow or
 * dust. Awake builds the pool from the template sprite and its clones. OnEnable can prewarm half
 * of the pool once. Each LateUpdate may respawn the next pool slot in turn, then ages every
 * particle, fading it in and out and steering it with Perlin noise until its lifetime ends and it
 * is hidden.
 */
using System;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Effects
{
    [DisallowMultipleComponent]
    public class AirParticles : MonoBehaviour
    {
        /// <summary>
        /// Template sprite that becomes pool slot 0 and the source of every clone.
        /// </summary>
        [SerializeField]
        private SpriteRenderer _particle;
        /// <summary>
        /// Pool size; Awake clamps it to at least 1.
        /// </summary>
        [SerializeField]
        private int _particlesCount;
        [SerializeField]
        private float _minSpawnDelay;
        [SerializeField]
        private float _maxSpawnDelay;
        [SerializeField]
        private float _minSize;
        [SerializeField]
        private float _maxSize;
        [SerializeField]
        private float _minLifeTime;
        [SerializeField]
        private float _maxLifeTime;
        [SerializeField]
        private Vector2 _spawnArea;
        [SerializeField]
        private float _frequency = 0.1f;
        [SerializeField]
        private float _speed = 1.0f;
        [SerializeField]
        private float _angle = 15.0f;
        [SerializeField]
        private bool _preWarm;        

        /// <summary>
        /// Fixed pool used as a ring; _nextParticleIdx is the slot the next spawn takes.
        /// </summary>
        private Particle[] _particles;
        private int _nextParticleIdx;
        private float _nextParticleSpawnTime;

        /// <summary>
        /// Per-slot state: Time is age in seconds, Size scales only the alpha, and Direction is a
        /// unit vector in the XY plane.
        /// </summary>
        private class Particle
        {
            public SpriteRenderer Renderer;
            public float Time;
            public float LifeTime;
            public float Size;
            public Vector3 Direction;

            public Particle(SpriteRenderer renderer)
            {
                Renderer = renderer;
            }
        }

        private void Awake()
        {
            if (_particle == null)
            {
                Debug.Log($"no snow particle defined");
                gameObject.SetActiveSafe(false);
                return;
            }
            
            // Hiding the template before the loop means each clone copies its inactive state, so
            // the whole pool starts hidden.
            _particles = new Particle[Mathf.Max(_particlesCount, 1)];
            _particles[0] = new Particle(_particle);
            _particle.gameObject.SetActiveSafe(false);

            for (int i = 1; i < _particles.Length; i++)
                _particles[i] = new Particle(Instantiate(_particle.gameObject, transform).GetComponent<SpriteRenderer>());
        }

        private void OnEnable()
        {
            if (!_preWarm)
                return;

            // Integer division, so a pool of 5 prewarms 2 particles.
            var particlesForPrewarm = _particles.Length / 2;
            for (int i = 0; i < particlesForPrewarm; i++)
            {
                var p = _particles[i];
                p.LifeTime = UnityEngine.Random.Range(_minLifeTime, _maxLifeTime);
                // A random age inside the lifetime makes the prewarmed particles start mid-fade
                // rather than all fading in together.
                p.Time = UnityEngine.Random.Range(0.0f, p.LifeTime);

                p.Size = UnityEngine.Random.Range(_minSize, _maxSize);
                p.Direction = new Vector3(UnityEngine.Random.Range(-1.0f, 1.0f), UnityEngine.Random.Range(-1.0f, 1.0f)).normalized;
                p.Renderer.transform.position = transform.position + new Vector3(UnityEngine.Random.Range(-_spawnArea.x, _spawnArea.x) / 2.0f, UnityEngine.Random.Range(-_spawnArea.y, _spawnArea.y) / 2.0f);
                p.Renderer.sortingOrder = Mathf.RoundToInt(1000 * p.Renderer.transform.position.y);
                p.Renderer.gameObject.SetActiveSafe(true);
            }

            Array.Sort(_particles, (Particle a, Particle b) =>
            {
                return a.LifeTime.CompareTo(b.LifeTime);
            });

            // the sort puts the particles not spawned yet (no lifetime) first
            _nextParticleIdx = 0;
            _nextParticleSpawnTime = Time.time + UnityEngine.Random.Range(_minSpawnDelay, _maxSpawnDelay);
            // Clearing the flag limits prewarming to the first enable.
            _preWarm = false;
        }

        private void LateUpdate()
        {
            // A slot is reused only once its previous particle has been hidden, so a fast spawn
            // delay cannot cut a live particle short; the spawn just waits.
            if (_nextParticleSpawnTime < Time.time && !_particles[_nextParticleIdx].Renderer.gameObject.activeInHierarchy)
            {
                var particle = _particles[_nextParticleIdx];
                // Offsets span ±_spawnArea/2 on each axis, which keeps spawns inside the box drawn
                // by OnDrawGizmos.
                particle.Renderer.transform.position = transform.position + new Vector3(UnityEngine.Random.Range(-_spawnArea.x, _spawnArea.x) / 2.0f, UnityEngine.Random.Range(-_spawnArea.y, _spawnArea.y) / 2.0f);
                particle.Time = 0.0f;
                particle.LifeTime = UnityEngine.Random.Range(_minLifeTime, _maxLifeTime);
                particle.Size = UnityEngine.Random.Range(_minSize, _maxSize);
                particle.Direction = new Vector3(UnityEngine.Random.Range(-1.0f, 1.0f), UnityEngine.Random.Range(-1.0f, 1.0f)).normalized;
                particle.Renderer.gameObject.SetActiveSafe(true);

                _nextParticleIdx++;
                if (_nextParticleIdx >= _particles.Length)
                    _nextParticleIdx = 0;

                _nextParticleSpawnTime = Time.time + UnityEngine.Random.Range(_minSpawnDelay, _maxSpawnDelay);
            }

            var deltaTime = Time.deltaTime;
            for (int i = 0; i < _particles.Length; i++)
            {
                var particle = _particles[i];
                // Age advances for every slot, live or not; a slot that was never spawned keeps
                // LifeTime 0 and stays in the else branch.
                particle.Time += deltaTime;

                if (particle.Time < particle.LifeTime)
                {
                    // Maps age to the range -1..1, so the fade 1 - n^4 is 0 at birth and death and
                    // 1 halfway; at a quarter of the lifetime n = -0.5, giving 0.9375.
                    var normTime = particle.Time / particle.LifeTime * 2.0f - 1.0f;
                    var intensity = 1.0f - normTime * normTime * normTime * normTime;
                    var color = particle.Renderer.color;
                    color.a = intensity * particle.Size;
                    particle.Renderer.color = color;
                    // Sorting order follows height, so y = 0.0123 gives 12.
                    particle.Renderer.sortingOrder = Mathf.RoundToInt(1000 * particle.Renderer.transform.position.y);

                    float seed = particle.Renderer.transform.position.x + particle.Renderer.transform.position.y;
                    // Noise is sampled from the particle's own position, so the turn stays within
                    // about ±_angle degrees and nearby particles steer alike.
                    var angle = (Mathf.PerlinNoise(seed * _frequency, 0) - 0.5f) * 2 * _angle;

                    particle.Direction = Quaternion.AngleAxis(angle, Vector3.forward) * particle.Direction;
                    // A second noise sample scales the step, so each particle's speed varies
                    // between 0 and about _speed units per second.
                    particle.Renderer.transform.position += particle.Direction * Mathf.PerlinNoise(0, seed) * _speed * deltaTime;
                }
                else if (_particles[i].Renderer.gameObject.activeInHierarchy)
                {
                    _particles[i].Renderer.gameObject.SetActiveSafe(false);
                }
            }
        }

        private void OnDrawGizmos()
        {
            Gizmos.DrawWireCube(transform.position, _spawnArea);
        }
    }
}
