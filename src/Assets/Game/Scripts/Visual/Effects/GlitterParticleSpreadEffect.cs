/*
 * Plays a burst of sprite particles thrown from one point within a cone around the root's up
 * direction, then pulled by gravity and slowed by a per-frame drag factor. Awake builds parallel
 * per-slot arrays, with the serialized sprite as slot 0. Play resets every slot with a random
 * launch velocity, spin, colour and lifetime, and restarts the Execute coroutine. Execute
 * integrates each slot until all lifetimes have passed, then stores the object in its pool or
 * deactivates it.
 */
using System.Collections;
using Assets.Utilities.Attributes;
using Assets.Utilities.Pool;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Effects {
    [DisallowMultipleComponent]
    public class GlitterParticleSpreadEffect : MonoBehaviour, IPoolableGameObject {
        [SerializeField]
        private bool _playOnEnable = false;

        [SerializeField]
        private SpriteRenderer _particle = default;
        [SerializeField]
        private int _numberOfParticles = default;
        [SerializeField]
        private float _spreadAngleRange = default;
        [SerializeField]
        private float _minSpeed = default;
        [SerializeField]
        private float _maxSpeed = default;
        /// <summary>
        /// The velocity is divided by this every frame, not every second. At 1 there is no damping;
        /// at 2 the velocity halves each frame.
        /// </summary>
        [SerializeField, Range(1.00f, 3.00f)]
        private float _airResistance = 1.00f;
        [SerializeField]
        private float _minRotationSpeed = default;
        [SerializeField]
        private float _maxRotationSpeed = default;
        [SerializeField]
        private float _minScale = default;
        [SerializeField]
        private float _maxScale = default;
        [SerializeField]
        private float _minSpeedTowardParticleOrientation = default;
        [SerializeField]
        private float _maxSpeedTowardParticleOrientation = default;
        [SerializeField]
        private float _gravity = default;
        [SerializeField]
        private float _minLifeTime = default;
        [SerializeField]
        private float _maxLifeTime = default;
        [SerializeField]
        private Color _colorOffset = default;

        private SpriteRenderer[] _particles = default;
        private Vector3[] _rotationAxis = default;
        /// <summary>
        /// Simulated positions are kept apart from the transforms so that z can be pinned to the
        /// root's depth each frame.
        /// </summary>
        private Vector3[] _position = default;
        private Vector3[] _velocity = default;
        private Color[] _color = default;
        private float[] _rotationSpeed = default;
        private float[] _speedTowardParticleOrientation = default;
        private float[] _lifeTime = default;
        private float[] _time = default;

        /// <summary>
        /// Saturation and value taken from _colorOffset; each particle only randomizes the hue.
        /// </summary>
        private float _s = default;
        private float _v = default;

        private Coroutine _coroutine = default;

        private IStorable _storable = default;

        /// <summary>
        /// A non-null storable makes Execute return the object to the pool instead of deactivating
        /// it.
        /// </summary>
        public void Init(IStorable storable) {
            _storable = storable;
        }
        public void Deinit() { }


        public void Play(Vector3 position) {
            if (_coroutine != null) {
                StopCoroutine(_coroutine);
            }

            transform.position = position;

            // Tilt of the root's up axis from world up around Z, so the cone follows how the
            // effect is rotated.
            float angle = Vector3.SignedAngle(Vector3.up, transform.up, Vector3.forward);
            // The cone is centred on that tilt. A _spreadAngleRange of 60 gives launch directions
            // within ±30 degrees of it.
            float rangeAngle = _spreadAngleRange / 2.00f;

            for (int i = 0; i < _particles.Length; i++) {
                float scale = Random.Range(_minScale, _maxScale);
                _rotationAxis[i] = new Vector3(Random.Range(-1.00f, 1.00f), Random.Range(-1.00f, 1.00f), Random.Range(-1.00f, 1.00f));

                _particles[i].gameObject.SetActive(false);
                _particles[i].transform.position = _position[i] = position;
                _particles[i].transform.localScale = new Vector3(scale, scale, 1.00f);
                _particles[i].transform.localRotation = Quaternion.AngleAxis(Random.Range(0.00f, 360.00f), _rotationAxis[i]);
                // The launch vector is up with a random speed, rotated into the cone. For example,
                // with the root tilted 90 degrees the particles are thrown toward -X, give or take
                // half the spread.
                _velocity[i] = Quaternion.AngleAxis(angle + Random.Range(-rangeAngle, rangeAngle), Vector3.forward) * new Vector3(0.00f, Random.Range(_minSpeed, _maxSpeed));

                _color[i] = Color.HSVToRGB(Random.Range(0.00f, 1.00f), _s, _v);

                _rotationSpeed[i] = Random.Range(_minRotationSpeed, _maxRotationSpeed);
                _speedTowardParticleOrientation[i] = Random.Range(_minSpeedTowardParticleOrientation, _maxSpeedTowardParticleOrientation);

                // below is 0 when the sprite faces -Z and 1 when it faces +Z; its fourth power
                // fades the random hue toward white only as the sprite turns well toward +Z.
                float below = 0.50f + Vector3.Dot(-_particles[i].transform.forward, -Vector3.forward) * 0.50f;
                _particles[i].color = Color.Lerp(_color[i], Color.white, below * below * below * below);

                _lifeTime[i] = Random.Range(_minLifeTime, _maxLifeTime);
                _time[i] = 0.00f;
            }

            _coroutine = StartCoroutine(Execute());
        }


        private void Awake() {
            _particles = new SpriteRenderer[_numberOfParticles];
            _rotationAxis = new Vector3[_numberOfParticles];
            _position = new Vector3[_numberOfParticles];
            _velocity = new Vector3[_numberOfParticles];
            _color = new Color[_numberOfParticles];
            _rotationSpeed = new float[_numberOfParticles];
            _speedTowardParticleOrientation = new float[_numberOfParticles];
            _lifeTime = new float[_numberOfParticles];
            _time = new float[_numberOfParticles];

            for (int i = 1; i < _numberOfParticles; i++) {
                GameObject clone = Instantiate(_particle.gameObject);
                _particles[i] = clone.GetComponent<SpriteRenderer>();
                clone.transform.SetParent(this.transform);
                clone.SetActive(false);
            }
            _particles[0] = _particle;

            _particle.transform.SetParent(transform);
            _particle.gameObject.SetActive(false);

            Color.RGBToHSV(_colorOffset, out _, out _s, out _v);
        }
        private void OnDisable() {
            gameObject.SetActiveSafe(false);

            if (_coroutine == null) {
                return;
            }

            StopCoroutine(_coroutine);
            _coroutine = null;
        }
        private void OnEnable() {
            if (_playOnEnable) {
                Play(transform.position);
            }
        }

        /// <summary>
        /// Unlike the multi-position glitter effect, every slot is always animated.
        /// </summary>
        private IEnumerator Execute() {
            for (int i = 0; i < _particles.Length; i++) {
                _particles[i].gameObject.SetActive(true);
            }

            Vector3 gravity = new Vector3(0.00f, -_gravity, 0.00f);

            int toUpdateCounter = default;
            do {
                toUpdateCounter = 0;

                for (int i = 0; i < _particles.Length; i++) {
                    // An expired slot is hidden and not counted, so the loop stops after the first
                    // frame in which every lifetime has passed.
                    if (_time[i] > _lifeTime[i]) {
                        _particles[i].gameObject.SetActiveSafe(false);
                    } else {
                        _time[i] += Time.deltaTime;

                        _particles[i].transform.localRotation *= Quaternion.AngleAxis(_rotationSpeed[i] * Time.deltaTime, _rotationAxis[i]);

                        // Example: a velocity of (0, 10) with gravity 9.8, a 0.02 s step and
                        // resistance 1.25 becomes (10 - 0.196) / 1.25 ≈ 7.84 upward.
                        _velocity[i] = (_velocity[i] + gravity * Time.deltaTime) / _airResistance;
                        // On top of the ballistic velocity, each particle also pushes along its
                        // own spinning up axis, which makes the paths wobble.
                        _position[i] += (_particles[i].transform.up * _speedTowardParticleOrientation[i] + _velocity[i]) * Time.deltaTime;
                        Vector3 position = _position[i];
                        position.z = transform.position.z;
                        _particles[i].transform.position = position;

                        float below = 0.50f + Vector3.Dot(-_particles[i].transform.forward, -Vector3.forward) * 0.50f;
                        _particles[i].color = Color.Lerp(_color[i], Color.white, below * below * below * below);

                        toUpdateCounter++;
                    }
                }

                yield return new WaitForEndOfFrame();

            } while (toUpdateCounter > 0);

            yield return new WaitForEndOfFrame();

            _coroutine = null;

            // Without a pool the object simply deactivates itself, ready for the next Play.
            if (_storable == null) {
                gameObject.SetActive(false);
            } else {
                _storable.Store();
            }
        }
    }
}
