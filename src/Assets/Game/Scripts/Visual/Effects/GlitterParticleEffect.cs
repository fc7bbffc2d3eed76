/*
 * Plays a short burst of pooled sprite particles that tumble, drift and fall until each one's
 * random lifetime runs out. Awake builds one parallel set of arrays, one slot per particle, with
 * the serialized sprite as slot 0. Either Play overload randomizes every used slot and restarts
 * the Execute coroutine, which animates the slots each frame. When all slots have expired, Execute
 * hands the object back to its pool if Init supplied one, and otherwise deactivates it.
 */
using System.Collections;
using Assets.Utilities.Pool;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Effects {
    [DisallowMultipleComponent]
    public class GlitterParticleEffect : MonoBehaviour, IPoolableGameObject {
        [SerializeField]
        private bool _playOnEnable = false;

        [SerializeField]
        private SpriteRenderer _particle = default;
        [SerializeField]
        private int _numberOfParticles = default;
        [SerializeField]
        private float _minSpawnRange = default;
        [SerializeField]
        private float _maxSpawnRange = default;
        [SerializeField]
        private float _minRotationSpeed = default;
        [SerializeField]
        private float _maxRotationSpeed = default;
        [SerializeField]
        private float _minScale = default;
        [SerializeField]
        private float _maxScale = default;
        [SerializeField]
        private float _minSpeed = default;
        [SerializeField]
        private float _maxSpeed = default;
        [SerializeField]
        private float _minFallSpeed = default;
        [SerializeField]
        private float _maxFallSpeed = default;
        [SerializeField]
        private float _minLifeTime = default;
        [SerializeField]
        private float _maxLifeTime = default;
        [SerializeField]
        private Color _colorOffset = default;

        /// <summary>
        /// Every array from here down has _numberOfParticles entries, and index i always describes
        /// the same sprite.
        /// </summary>
        private SpriteRenderer[] _particles = default;
        private Vector3[] _rotationAxis = default;
        private Color[] _color = default;
        private float[] _rotationSpeed = default;
        private float[] _speed = default;
        private float[] _fallSpeed = default;
        private float[] _lifeTime = default;
        private float[] _time = default;
        
        /// <summary>
        /// Saturation and value taken from _colorOffset. Each particle gets a random hue but shares
        /// these, so a pure red offset (s = 1, v = 1) yields fully saturated, full-brightness
        /// colours of any hue.
        /// </summary>
        private float _s = default;
        private float _v = default;

        /// <summary>
        /// Only indices below this count are animated. The single-position Play uses every slot;
        /// the multi-position Play may use fewer.
        /// </summary>
        private int _particlesInPlay = default;

        private Coroutine _coroutine = default;

        private IStorable _storable = default;

        /// <summary>
        /// Called by the pool. A non-null storable makes Execute store the object instead of
        /// deactivating it when the burst ends.
        /// </summary>
        public void Init(IStorable storable) {
            _storable = storable;
        }
        public void Deinit() { }


        /// <summary>
        /// Calling Play again while a burst runs stops the old coroutine and re-randomizes every
        /// particle, so the burst restarts rather than stacking.
        /// </summary>
        public void Play(Vector3 position) {
            if (_coroutine != null) {
                StopCoroutine(_coroutine);
            }

            transform.position = position;
            Vector3 offset = Vector3.up;

            for (int i = 0; i < _particles.Length; i++) {
                // The offset points straight up with a random length. Rotating it about Z places
                // the particle on a ring between the min and max spawn range around the root.
                offset.y = Random.Range(_minSpawnRange, _maxSpawnRange);

                float scale = Random.Range(_minScale, _maxScale);
                _rotationAxis[i] = new Vector3(Random.Range(-1.00f, 1.00f), Random.Range(-1.00f, 1.00f), Random.Range(-1.00f, 1.00f));

                _particles[i].gameObject.SetActive(false);
                _particles[i].transform.localPosition = Quaternion.AngleAxis(Random.Range(0.00f, 360.00f), Vector3.forward) * offset;
                _particles[i].transform.localScale = new Vector3(scale, scale, 1.00f);
                _particles[i].transform.localRotation = Quaternion.AngleAxis(Random.Range(0.00f, 360.00f), _rotationAxis[i]);

                _color[i] = Color.HSVToRGB(Random.Range(0.00f, 1.00f), _s, _v);

                _rotationSpeed[i] = Random.Range(_minRotationSpeed, _maxRotationSpeed);
                _speed[i] = Random.Range(_minSpeed, _maxSpeed);
                _fallSpeed[i] = Random.Range(_minFallSpeed, _maxFallSpeed);

                // -forward · -Z equals the particle's forward z, so below runs from 0 when the
                // sprite faces -Z to 1 when it faces +Z. Raised to the fourth power, it only
                // whitens sprites turned well toward +Z; edge-on gives 0.5^4 = 0.0625.
                float below = 0.50f + Vector3.Dot(-_particles[i].transform.forward, -Vector3.forward) * 0.50f;
                _particles[i].color = Color.Lerp(_color[i], Color.white, below * below * below * below);

                _lifeTime[i] = Random.Range(_minLifeTime, _maxLifeTime);
                _time[i] = 0.00f;
            }

            _particlesInPlay = _particles.Length;

            _coroutine = StartCoroutine(Execute());
        }
        /// <summary>
        /// Spreads the pool over several world points. The root stays where it is, and particles
        /// are placed by world position.
        /// </summary>
        public void Play(Vector3[] positions, int particlesPerPosition) {
            if (_coroutine != null) {
                StopCoroutine(_coroutine);
            }

            Vector3 offset = Vector3.up;

            // For example, 3 positions with 2 particles each use 6 slots, capped by the pool size.
            // With an empty array the count is 0, no slot is set up, and Execute finishes almost
            // at once.
            _particlesInPlay = Mathf.Min(_particles.Length, particlesPerPosition * positions.Length);
            for (int i = 0; i < _particles.Length; i++) {
                _particles[i].gameObject.SetActiveSafe(false);

                if (i < _particlesInPlay) {
                    offset.y = Random.Range(_minSpawnRange, _maxSpawnRange);

                    float scale = Random.Range(_minScale, _maxScale);
                    _rotationAxis[i] = new Vector3(Random.Range(-1.00f, 1.00f), Random.Range(-1.00f, 1.00f), Random.Range(-1.00f, 1.00f));

                    _particles[i].gameObject.SetActive(false);
                    // Slots cycle through the positions: i = 0..5 with 3 positions map to 0, 1, 2,
                    // 0, 1, 2.
                    _particles[i].transform.position = positions[i % positions.Length] + Quaternion.AngleAxis(Random.Range(0.00f, 360.00f), Vector3.forward) * offset;
                    _particles[i].transform.localScale = new Vector3(scale, scale, 1.00f);
                    _particles[i].transform.localRotation = Quaternion.AngleAxis(Random.Range(0.00f, 360.00f), _rotationAxis[i]);

                    _color[i] = Color.HSVToRGB(Random.Range(0.00f, 1.00f), _s, _v);

                    _rotationSpeed[i] = Random.Range(_minRotationSpeed, _maxRotationSpeed);
                    _speed[i] = Random.Range(_minSpeed, _maxSpeed);
                    _fallSpeed[i] = Random.Range(_minFallSpeed, _maxFallSpeed);

                    float below = 0.50f + Vector3.Dot(-_particles[i].transform.forward, -Vector3.forward) * 0.50f;
                    _particles[i].color = Color.Lerp(_color[i], Color.white, below * below * below * below);

                    _lifeTime[i] = Random.Range(_minLifeTime, _maxLifeTime);
                    _time[i] = 0.00f;
                }
            }
            _coroutine = StartCoroutine(Execute());
        }


        /// <summary>
        /// The serialized sprite fills slot 0 and clones fill 1..n-1. All are parented under this
        /// object and hidden until Execute shows them.
        /// </summary>
        private void Awake() {
            _particles = new SpriteRenderer[_numberOfParticles];
            _rotationAxis = new Vector3[_numberOfParticles];
            _color = new Color[_numberOfParticles];
            _rotationSpeed = new float[_numberOfParticles];
            _speed = new float[_numberOfParticles];
            _fallSpeed = new float[_numberOfParticles];
            _lifeTime = new float[_numberOfParticles];
            _time = new float[_numberOfParticles];

            for (int i = 1; i < _numberOfParticles; i++) {
                GameObject clone = Instantiate(_particle.gameObject);
                _particles[i] = clone.GetComponent<SpriteRenderer>();
                clone.transform.SetParent(transform);
                clone.SetActive(false);
            }
            _particles[0] = _particle;

            _particle.transform.SetParent(transform);
            _particle.gameObject.SetActive(false);

            Color.RGBToHSV(_colorOffset, out _, out _s, out _v);
        }
        /// <summary>
        /// Stopping here leaves particles where they were. The next Play repositions and
        /// re-randomizes them anyway.
        /// </summary>
        private void OnDisable() {
            if (_coroutine == null) {
                return;
            }

            StopCoroutine(_coroutine);
            _coroutine = null;
        }
        /// <summary>
        /// OnEnable runs after Awake, so the arrays already exist when a play-on-enable burst
        /// starts.
        /// </summary>
        private void OnEnable() {
            if (_playOnEnable) {
                Play(transform.position);
            }
        }

        /// <summary>
        /// Shows only the slots in play. Slots beyond _particlesInPlay stay hidden, as Play left
        /// them.
        /// </summary>
        private IEnumerator Execute() {
            for (int i = 0; i < _particlesInPlay; i++) {
                _particles[i].gameObject.SetActive(true);
            }

            Vector3 down = Vector3.down;

            int toUpdateCounter = default;
            do {
                toUpdateCounter = 0;

                for (int i = 0; i < _particlesInPlay; i++) {
                    // Expired slots are hidden and no longer counted. A particle's time is
                    // compared before it is advanced, so it gets one last update on the frame it
                    // crosses its lifetime.
                    if (_time[i] > _lifeTime[i]) {
                        _particles[i].gameObject.SetActiveSafe(false);
                    } else {
                        _time[i] += Time.deltaTime;

                        down.y = _fallSpeed[i];
                        // The step is subtracted. A particle therefore moves against its own up
                        // axis at _speed, and a positive _fallSpeed moves it down.
                        _particles[i].transform.position -= (_particles[i].transform.up * _speed[i] + down) * Time.deltaTime;
                        _particles[i].transform.localRotation *= Quaternion.AngleAxis(_rotationSpeed[i] * Time.deltaTime, _rotationAxis[i]);

                        float below = 0.50f + Vector3.Dot(-_particles[i].transform.forward, -Vector3.forward) * 0.50f;
                        _particles[i].color = Color.Lerp(_color[i], Color.white, below * below * below * below);

                        toUpdateCounter++;
                    }
                }

                yield return new WaitForEndOfFrame();

            } while (toUpdateCounter > 0);

            yield return new WaitForEndOfFrame();

            _coroutine = null;

            // Without a pool the object simply switches itself off.
            if (_storable == null) {
                gameObject.SetActive(false);
            } else {
                _storable.Store();
            }
        }
    }
}
