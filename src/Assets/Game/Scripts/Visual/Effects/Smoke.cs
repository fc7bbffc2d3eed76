/*
 * Runs a pooled particle effect: particles rise from a rectangle around this object, drift
 * sideways, fade out and grow over a random lifetime. Awake builds a fixed pool from the presets,
 * and LateUpdate both spawns particles and animates them. The pool is reused in ring order, and a
 * slot is spawned again only after its particle has expired and been deactivated. The parallel
 * per-particle arrays share one index per pool slot.
 */
using Assets.Utilities.Types.Extensions;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Effects
{
    /// <summary>
    /// This effect spawns particles from `_particlePresets` in `_spawnArea` and moves them upwards with a random speed, fading them out over their lifetime. And can be tinted.
    /// </summary>
    [DisallowMultipleComponent]
    public class Smoke : MonoBehaviour
    {
        #region Serialized fields

        [SerializeField]
        private SpriteRenderer[] _particlePresets;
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
        private float _minSpeed;
        [SerializeField]
        private float _maxSpeed;
        [SerializeField]
        private Gradient _colorOverLifeTime;
        [SerializeField]
        private Vector2 _spawnArea;
        /// <summary>
        /// When this is not about 1, particles are stretched along local y by this factor and
        /// turned to follow their movement.
        /// </summary>
        [SerializeField]
        private float _scaleBySpeed = 1;
        [SerializeField]
        private float _xDrift = 1;

        #endregion

        #region Private fields

        /// <summary>
        /// Pool slots; each index also selects the entries in _time, _lifeTime, _size and _speed.
        /// </summary>
        private SpriteRenderer[] _particles;
        private float[] _time;
        private float[] _lifeTime;
        private float[] _size;
        private float[] _speed;
        private int _nextParticleIdx;
        private float _nextParticleSpawnTime;

        #endregion

        #region Monobehaviour callbacks

        private void Awake()
        {
            if (_particlePresets == null || _particlePresets.Length == 0)
            {
                Debug.Log("no snow particle defined");
                // Disabling the object keeps LateUpdate from running against arrays that were
                // never allocated.
                gameObject.SetActiveSafe(false);
                return;
            }
            // The pool is never smaller than the preset count, so each preset gets a slot.
            _particlesCount = Mathf.Max(_particlesCount, _particlePresets.Length);
            _particles = new SpriteRenderer[_particlesCount];
            _time = new float[_particlesCount];
            _lifeTime = new float[_particlesCount];
            _size = new float[_particlesCount];
            _speed = new float[_particlesCount];
            for (int i = 0; i < _particlePresets.Length; i++)
            {
                _particles[i] = _particlePresets[i];
                _particles[i].gameObject.SetActiveSafe(false);
                _lifeTime[i] = 0;
                // _time above _lifeTime marks the slot as expired, so it stays hidden until it is
                // spawned.
                _time[i] = 1;
            }
            for (int i = _particlePresets.Length; i < _particles.Length; i++)
            {
                // Presets were already deactivated above, so clones start inactive too; their
                // zeroed _time and _lifeTime make the first LateUpdate treat them as expired.
                GameObject clone = Instantiate(_particlePresets[i % _particlePresets.Length].gameObject, transform);
                _particles[i] = clone.GetComponent<SpriteRenderer>();
            }
        }

        private void LateUpdate()
        {
            // At most one particle spawns per frame, and only if the next ring slot is free; a
            // busy slot delays spawning rather than skipping ahead.
            if (_nextParticleSpawnTime < Time.time && !_particles[_nextParticleIdx].gameObject.activeInHierarchy)
            {
                _time[_nextParticleIdx] = 0;
                _lifeTime[_nextParticleIdx] = Random.Range(_minLifeTime, _maxLifeTime);
                _size[_nextParticleIdx] = Random.Range(_minSize, _maxSize);
                _speed[_nextParticleIdx] = Random.Range(_minSpeed, _maxSpeed);
                SpriteRenderer particle = _particles[_nextParticleIdx];
                // Halving the range keeps spawns inside the rectangle drawn by OnDrawGizmos; for
                // example, an x extent of 4 gives offsets in -2..2. The z offset grows with
                // lifetime, so lifetime 3 adds 0.03.
                particle.transform.position = transform.position + new Vector3(Random.Range(-_spawnArea.x, _spawnArea.x) / 2, Random.Range(-_spawnArea.y, _spawnArea.y) / 2, _lifeTime[_nextParticleIdx] * 0.01f);
                // Scale starts at zero and grows as the particle fades.
                particle.transform.localScale = new Vector3(0, 0, 1);
                particle.transform.localRotation = Quaternion.AngleAxis(Random.Range(0f, 360f), Vector3.forward);
                particle.gameObject.SetActiveSafe(true);


                _nextParticleIdx++;
                if (_nextParticleIdx >= _particles.Length)
                {
                    _nextParticleIdx = 0;
                }
                _nextParticleSpawnTime = Time.time + Random.Range(_minSpawnDelay, _maxSpawnDelay);
            }

            for (int i = 0; i < _particles.Length; i++)
            {
                _time[i] += Time.deltaTime;
                if (_time[i] < _lifeTime[i])
                {
                    SpriteRenderer particle = _particles[i];
                    Vector3 oldLocation = particle.transform.position;
                    float t = _time[i] / _lifeTime[i];
                    // This quadratic falls from 1 to 0: t=0 gives 1, and t=0.5 gives 0.25.
                    float fadeOut = (t - 1) * (t - 1);
                    Color color = _colorOverLifeTime.Evaluate(t);
                    color.a = fadeOut;
                    particle.color = color;
                    // Perlin noise is remapped from roughly 0..1 to -1..1 and scaled by frame
                    // time, so particles sway according to their position.
                    float wave = (Mathf.PerlinNoise(particle.transform.position.x, particle.transform.position.y) - 0.5f) * 2 * Time.deltaTime;
                    particle.transform.position += new Vector3(wave * _xDrift, _speed[i] * Time.deltaTime);
                   
                    // The size grows as alpha falls; for example, size 2 at t=0.5 gives
                    // 2*(1-0.25)=1.5.
                    float scale = _size[i] * (1 - fadeOut);
                    if (System.Math.Abs(_scaleBySpeed - 1) > 0.01f)
                    {
                        particle.transform.localScale = new Vector3(scale, scale * _scaleBySpeed, 1);

                        Vector3 direction = particle.transform.position - oldLocation;
                        // The angle of this frame's movement, measured from the x axis, in
                        // degrees.
                        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
                        particle.transform.localRotation = Quaternion.AngleAxis(angle + 90, Vector3.forward);
                    }
                    else
                    {
                        particle.transform.localScale = new Vector3(scale, scale, 1);
                    }
                }
                else if (_particles[i].gameObject.activeInHierarchy)
                {
                    _particles[i].gameObject.SetActiveSafe(false);
                }
            }
        }

        private void OnDrawGizmos()
        {
            // Draws the full spawn area, which matches the halved random offsets used for
            // spawning.
            Gizmos.DrawWireCube(transform.position, _spawnArea);
        }

        #endregion
    }
}
