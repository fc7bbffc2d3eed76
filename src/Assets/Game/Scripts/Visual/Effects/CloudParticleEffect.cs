/*
 * Emits a burst of cloud-like sprite particles that drift upward, spin and fade, either around
 * this object's position or spread over a list of world positions. Awake creates a fixed pool of
 * particle sprites with parallel per-particle arrays. Each Play overload randomises the particles
 * it will use, sets _particlesInPlay and restarts Execute, which advances only that many particles
 * each frame. The configured ColorMode decides both the starting colour in Play and how colour
 * changes in Execute. On finish the object is returned through an IStorable from Init, or else
 * optionally deactivated.
 */
using System.Collections;
using Assets.Utilities.Pool;
using Assets.Utilities.Types.Extensions;
using UnityEngine;
using UnityEngine.Rendering;

namespace Assets.Game.Scripts.Visual.Effects
{
    [DisallowMultipleComponent]
    public class CloudParticleEffect : MonoBehaviour, IPoolableGameObject
    {
        /// <summary>
        /// RandomColorFromGradient takes one random gradient sample per particle and then only
        /// fades its alpha; GradientOverTime starts at the gradient's left end and evaluates it
        /// along each particle's life progress.
        /// </summary>
        private enum ColorMode
        {
            RandomColorFromGradient,
            GradientOverTime
        }

        [SerializeField]
        private bool _playOnEnable;
        /// <summary>
        /// Only used together with _playOnEnable: after the first enable, later enables no longer
        /// play.
        /// </summary>
        [SerializeField]
        private bool _playOnlyOnFirstEnable;

        /// <summary>
        /// Only consulted when no IStorable was given; with one, the effect is always handed back
        /// through Store() instead.
        /// </summary>
        [SerializeField]
        private bool _disableWhenFinished;

        [SerializeField]
        private SpriteRenderer _particle;
        [SerializeField]
        private Sprite[] _sprites;
        [SerializeField]
        private int _numberOfParticles;
        [SerializeField]
        private float _minSpawnRange;
        [SerializeField]
        private float _maxSpawnRange;
        [SerializeField]
        private float _minRotationSpeed;
        [SerializeField]
        private float _maxRotationSpeed;
        [SerializeField]
        private float _minScale;
        [SerializeField]
        private float _maxScale;
        [SerializeField]
        private float _minUprisingSpeed;
        [SerializeField]
        private float _maxUprisingSpeed;
        [SerializeField]
        private float _minLifeTime;
        [SerializeField]
        private float _maxLifeTime;
        [SerializeField]
        private Gradient _gradient;
        [SerializeField]
        private ColorMode _colorMode;

        private SpriteRenderer[] _particles;
        private float[] _rotationSpeed;
        private float[] _uprisingSpeed;
        private float[] _lifeTime;
        private float[] _time;
        /// <summary>
        /// World z of each particle right after spawning; Execute derives the particle's z from
        /// this base every frame.
        /// </summary>
        private float[] _z;
        /// <summary>
        /// Number of leading entries in the particle arrays that Execute animates; particles at or
        /// beyond this index stay inactive.
        /// </summary>
        private int _particlesInPlay;
        private Coroutine _coroutine;
        private IStorable _storable;

        private bool _initialEnable = true;

        public void Init(IStorable storable)
        {
            _storable = storable;
        }

        public void Deinit() { }

        public void Play(Vector3 position)
        {
            if (_coroutine != null)
            {
                StopCoroutine(_coroutine);
            }

            transform.position = position;

            var offset = Vector3.up;

            for (var i = 0; i < _particles.Length; ++i)
            {
                // offset becomes (0, r, 0) with a random radius r; rotating it by a random angle
                // about Z puts the particle on a circle of that radius around this object, in
                // local space.
                offset.y = UnityEngine.Random.Range(_minSpawnRange, _maxSpawnRange);

                var scale = UnityEngine.Random.Range(_minScale, _maxScale);
                _particles[i].gameObject.SetActiveSafe(false);
                _particles[i].transform.localPosition = Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), Vector3.forward) * offset;
                _particles[i].transform.localScale = new Vector3(scale, scale, 1);
                _particles[i].transform.localRotation = Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), Vector3.forward);
                // _sprites must be non-empty; the int overload of Random.Range excludes its upper
                // bound, so the index is always in range.
                _particles[i].sprite = _sprites[UnityEngine.Random.Range(0, _sprites.Length)];

                _rotationSpeed[i] = UnityEngine.Random.Range(_minRotationSpeed, _maxRotationSpeed);
                _uprisingSpeed[i] = UnityEngine.Random.Range(_minUprisingSpeed, _maxUprisingSpeed);

                switch (_colorMode)
                {
                    case ColorMode.RandomColorFromGradient:
                        _particles[i].color = _gradient.Evaluate(UnityEngine.Random.Range(0f, 1f));
                        break;
                    case ColorMode.GradientOverTime:
                        _particles[i].color = _gradient.Evaluate(0);
                        break;
                }

                _lifeTime[i] = UnityEngine.Random.Range(_minLifeTime, _maxLifeTime);
                _time[i] = 0f;

                // Read after the local position is set, so it holds the particle's spawned world
                // z.
                _z[i] = _particles[i].transform.position.z;
            }

            _particlesInPlay = _particles.Length;

            _coroutine = StartCoroutine(Execute());
        }

        /// <summary>
        /// Leaves this object's own position untouched and places particles in world space around
        /// the given positions.
        /// </summary>
        public void Play(Vector3[] positions, int particlesPerPosition)
        {
            if (_coroutine != null)
            {
                StopCoroutine(_coroutine);
            }

            var offset = Vector3.up;
            // Particles are dealt round-robin to the positions: with 10 particles, 3 positions and
            // 2 per position, 6 are in play, indices 0 and 3 go to positions[0], 1 and 4 to
            // positions[1], 2 and 5 to positions[2]. An empty positions array gives 0 in play, so
            // the modulo below is never reached and Execute finishes without animating anything.
            _particlesInPlay = Mathf.Min(_particles.Length, particlesPerPosition * positions.Length);

            for (var i = 0; i < _particles.Length; ++i)
            {
                _particles[i].gameObject.SetActiveSafe(false);

                // Unused particles are still deactivated so leftovers from an earlier, larger
                // burst disappear.
                if (i >= _particlesInPlay)
                {
                    continue;
                }

                offset.y = UnityEngine.Random.Range(_minSpawnRange, _maxSpawnRange);

                var scale = UnityEngine.Random.Range(_minScale, _maxScale);
                _particles[i].transform.position = positions[i % positions.Length] + Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), Vector3.forward) * offset;
                _particles[i].transform.localScale = new Vector3(scale, scale, 1);
                _particles[i].transform.localRotation = Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), Vector3.forward);
                _particles[i].sprite = _sprites[UnityEngine.Random.Range(0, _sprites.Length)];

                _rotationSpeed[i] = UnityEngine.Random.Range(_minRotationSpeed, _maxRotationSpeed);
                _uprisingSpeed[i] = UnityEngine.Random.Range(_minUprisingSpeed, _maxUprisingSpeed);

                switch (_colorMode)
                {
                    case ColorMode.RandomColorFromGradient:
                        _particles[i].color = _gradient.Evaluate(UnityEngine.Random.Range(0f, 1f));
                        break;
                    case ColorMode.GradientOverTime:
                        _particles[i].color = _gradient.Evaluate(0);
                        break;
                }

                _lifeTime[i] = UnityEngine.Random.Range(_minLifeTime, _maxLifeTime);
                _time[i] = 0f;

                _z[i] = _particles[i].transform.position.z;
            }

            _coroutine = StartCoroutine(Execute());
        }

        private void Awake()
        {
            _particles = new SpriteRenderer[_numberOfParticles];
            _rotationSpeed = new float[_numberOfParticles];
            _uprisingSpeed = new float[_numberOfParticles];
            _lifeTime = new float[_numberOfParticles];
            _time = new float[_numberOfParticles];
            _z = new float[_numberOfParticles];

            // _numberOfParticles must be at least 1: slot 0 reuses the template particle and slots
            // from 1 upward get clones parented under this object.
            for (var i = 1; i < _numberOfParticles; ++i)
            {
                var particle = Instantiate(_particle.gameObject);
                _particles[i] = particle.GetComponent<SpriteRenderer>();
                particle.transform.SetParent(transform);
                particle.SetActive(false);
            }

            _particles[0] = _particle;

            _particle.transform.SetParent(transform);
            _particle.gameObject.SetActive(false);

            _initialEnable = true;
        }

        private void OnDisable()
        {
            if (_coroutine == null)
            {
                return;
            }

            StopCoroutine(_coroutine);
            _coroutine = null;
        }

        private void OnEnable()
        {
            if (_playOnEnable)
            {
                if (_playOnlyOnFirstEnable && !_initialEnable)
                {
                    return;
                }

                Play(transform.position);
            }

            // Cleared after every enable, including ones that did not play, so
            // _playOnlyOnFirstEnable blocks every later play.
            _initialEnable = false;
        }

        private IEnumerator Execute()
        {
            for (var i = 0; i < _particlesInPlay; ++i)
            {
                _particles[i].gameObject.SetActiveSafe(true);
            }

            var offset = Vector3.up;
            int toUpdateCounter;

            do
            {
                toUpdateCounter = 0;

                for (var i = 0; i < _particlesInPlay; ++i)
                {
                    // Time advances before the lifetime check, so a particle is hidden on the
                    // first frame its time exceeds its lifetime and is no longer counted; the loop
                    // ends once every in-play particle has expired.
                    _time[i] += Time.deltaTime;

                    if (_time[i] > _lifeTime[i])
                    {
                        _particles[i].gameObject.SetActiveSafe(false);
                        continue;
                    }

                    // Only y of offset is non-zero, so this frame's step moves the particle
                    // straight up in world space.
                    offset.y = _uprisingSpeed[i] * Time.deltaTime;
                    var pos = _particles[i].transform.position + offset;
                    // Z is rebuilt from the spawn z plus a tenth of the current height, e.g. a
                    // particle spawned at z=0 that is now at y=2 gets z=0.2.
                    pos.z = _z[i] + pos.y * 0.1f;
                    _particles[i].transform.position = pos;

                    _particles[i].transform.localRotation *= Quaternion.AngleAxis(_rotationSpeed[i] * Time.deltaTime, Vector3.forward);

                    switch (_colorMode)
                    {
                        case ColorMode.RandomColorFromGradient:
                            Color c = _particles[i].color;
                            // Keeps the random hue and fades alpha linearly, e.g. 0.3 s into a 1.2
                            // s life gives alpha 0.75.
                            c.a = 1f - (_time[i] / _lifeTime[i]);
                            _particles[i].color = c;
                            break;
                        case ColorMode.GradientOverTime:
                            // Colour, alpha included, comes straight from the gradient at the
                            // particle's life progress.
                            _particles[i].color = _gradient.Evaluate(_time[i] / _lifeTime[i]);
                            break;
                    }

                    // Higher particles get lower sorting orders and so draw behind lower ones; y
                    // is weighted 100 times x, e.g. (0.2, 0.5) gives -50 and (0.2, 0.4) gives -40.
                    _particles[i].sortingOrder = -Mathf.RoundToInt(_particles[i].transform.position.x + _particles[i].transform.position.y * 100);

                    toUpdateCounter++;
                }

                yield return new WaitForEndOfFrame();
            }
            while (toUpdateCounter > 0);

            yield return new WaitForEndOfFrame();
            _coroutine = null;

            if (_storable == null)
            {
                if (_disableWhenFinished)
                {
                    gameObject.SetActive(false);
                }
            }
            else
            {
                _storable.Store();
            }
        }
    }
}
