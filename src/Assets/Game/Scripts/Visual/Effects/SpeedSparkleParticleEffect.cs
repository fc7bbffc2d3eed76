/*
 * Plays a burst of sparkle sprites that fan out from a point, fly outward, shrink and fade. Awake
 * builds a fixed set of sprites by cloning the serialized sparkle. Play randomizes each sprite's
 * angle, range, scale and lifetime into parallel arrays, then starts the Execute coroutine, which
 * animates every sprite each frame until all lifetimes run out. Execute then calls Store on the
 * storable passed to Init, or deactivates the object when Init was never called.
 */
using System.Collections;
using Assets.Game.Scripts.Audio;
using Assets.Utilities.Pool;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Effects
{
    [DisallowMultipleComponent]
    public class SpeedSparkleParticleEffect : MonoBehaviour, IPoolableGameObject
    {
        [SerializeField]
        private bool _playOnEnable;
        [SerializeField]
        private Color _defaultColor = Color.white;
        [SerializeField]
        private SpriteRenderer _sparkle;
        [SerializeField]
        private int _numberOfSparkles;
        [SerializeField]
        private float _startRange;
        [SerializeField]
        private float _minRange;
        [SerializeField]
        private float _maxRange;
        [SerializeField]
        private float _minScale;
        [SerializeField]
        private float _maxScale;
        [SerializeField]
        private float _speedScale;
        [SerializeField]
        private float _xScale;
        [SerializeField, Range(0.01f, 360f)]
        private float _arc = 360f;
        [SerializeField]
        private float _angleSpread = 2.0f;
        [SerializeField, Range(0f, 1f)]
        private float _randomizeOverallAngle;
        [SerializeField]
        private float _minLifeTime;
        [SerializeField]
        private float _maxLifeTime;
        [SerializeField]
        private SoundEffect _soundEffect;
        
        /// <summary>
        /// Parallel arrays indexed by sprite, all sized to _numberOfSparkles in Awake and refilled
        /// by each Play.
        /// </summary>
        private SpriteRenderer[] _sprites;
        private Vector3[] _direction;
        private float[] _scale;
        private float[] _range;
        private float[] _lifeTime;
        private float[] _time;
        private Coroutine _coroutine;
        private IStorable _storable;

        public void Init(IStorable storable)
        {
            _storable = storable;
        }

        public void Deinit()
        {
        }

        public void Play(Vector3 position)
        {
            Play(position, _defaultColor);       
        }
        
        public void Play(Vector3 position, Color color)
        {
            gameObject.SetActiveSafe(true);
            
            // Stopping the running coroutine first makes a replay restart every sprite rather than
            // run two animations over the same arrays.
            if (_coroutine != null)
            {
                StopCoroutine(_coroutine);
            }

            this.gameObject.transform.position = position;
            
            // With a 360° arc and 8 sprites, stepAngle is 45 and centeringOffset is 3.5, so i=0
            // gets +157.5° and i=7 gets -157.5°, a fan centred on zero.
            var stepAngle = _arc / _sprites.Length;
            var centeringOffset = (_sprites.Length / 2f - 0.5f);
            // Rotates the whole fan by up to one step, taken from the fractional part of Time.time
            // and scaled by _randomizeOverallAngle, so 0 keeps the fan fixed.
            var arcOffset = stepAngle * (Time.time % 1f) * _randomizeOverallAngle;
            for (var i = 0; i < _sprites.Length; i++)
            {
                var localScale = Random.Range(_minScale, _maxScale);
                var angle = Random.Range(-_angleSpread, _angleSpread) - stepAngle * (i - centeringOffset) + arcOffset;
                var rotation = Quaternion.Euler(0f, 0f, angle);
                    
                // Sprites stay hidden until Execute activates them, so they don't show for a frame
                // at last play's positions.
                _sprites[i].gameObject.SetActiveSafe(false);
                _sprites[i].transform.localScale = new Vector3(localScale, localScale * _speedScale, 1f);
                _sprites[i].transform.localRotation = rotation;
                _sprites[i].color = color;

                // Motion follows the sprite's rotated local up axis, the same axis _speedScale
                // stretches.
                _direction[i] = rotation * Vector3.up;
                _range[i] = Random.Range(_minRange, _maxRange);
                _scale[i] = localScale;
                _lifeTime[i] = Random.Range(_minLifeTime, _maxLifeTime);
                _time[i] = 0f;
            }

            _coroutine = StartCoroutine(Execute());

            _soundEffect?.Play();
        }

        private void Awake()
        {
            _sprites = new SpriteRenderer[_numberOfSparkles];
            _direction = new Vector3[_numberOfSparkles];
            _range = new float[_numberOfSparkles];
            _scale = new float[_numberOfSparkles];
            _lifeTime = new float[_numberOfSparkles];
            _time = new float[_numberOfSparkles];

            // Starts at 1 because slot 0 reuses the serialized sparkle itself, so
            // _numberOfSparkles must be at least 1.
            for (var i = 1; i < _numberOfSparkles; i++)
            {
                var go = GameObject.Instantiate(_sparkle.gameObject);
                _sprites[i] = go.GetComponent<SpriteRenderer>();
                go.transform.SetParent(transform);
                go.SetActive(false);
            }

            _sprites[0] = _sparkle;
            _sparkle.transform.SetParent(transform);
            _sparkle.gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            gameObject.SetActiveSafe(false);
            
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
                Play(this.gameObject.transform.position);
            }
        }

        private IEnumerator Execute()
        {
            for (var i = 0; i < _sprites.Length; i++)
            {
                _sprites[i].gameObject.SetActiveSafe(true);
            }
            
            int toUpdateCounter;
            do
            {
                toUpdateCounter = 0;

                for (var i = 0; i < _sprites.Length; i++)
                {
                    // Finished sprites are skipped, and the loop ends on the first pass that
                    // updates none.
                    if (_time[i] > _lifeTime[i])
                    {
                        continue;
                    }
                    
                    // Position.
                    _time[i] += Time.deltaTime;
                    var lifetimeNorm = _time[i] / _lifeTime[i];
                    // The clamp lets the frame that pushes time past the lifetime draw the end
                    // state, at full range with zero alpha.
                    if (lifetimeNorm > 1f) lifetimeNorm = 1f;
                    var x = lifetimeNorm - 1f;
                    // Quartic ease-out: at lifetimeNorm 0.5, x is -0.5, x⁴ is 0.0625, so the
                    // sprite has covered 93.75% of its travel.
                    var normPosition = 1f - (x * x * x * x);
                    _sprites[i].transform.localPosition = _direction[i] * Mathf.Lerp(_startRange, _range[i], normPosition);
                    // Width shrinks by the _xScale fraction; height falls to one third of its
                    // start value at the end.
                    _sprites[i].transform.localScale = new Vector3(_scale[i] * (1f - normPosition * _xScale), _scale[i] * _speedScale * (1f - normPosition / 1.5f), 1f);

                    // Alpha
                    x = (lifetimeNorm - 0.5f) * 2f;
                    // Parabola that is 0 at start and end and 1 at mid-life; at lifetimeNorm 0.25,
                    // x is -0.5 and alpha is 0.75.
                    var alpha = (1 - x * x);
                    var color = _sprites[i].color;
                    color.a = alpha;
                    _sprites[i].color = color;
                        
                    toUpdateCounter++;
                }
                
                yield return new WaitForEndOfFrame();
            } while (toUpdateCounter > 0);

            // Waits one more frame so the last drawn state, with zero alpha, is on screen before
            // the effect is stored or hidden.
            yield return new WaitForEndOfFrame();
            _coroutine = null;
            
            // Without a storable, plain deactivation hides the effect and lets OnDisable clear the
            // coroutine reference.
            if (_storable == null)
            {
                gameObject.SetActiveSafe(false);
            }
            else
            {
                _storable.Store();
            }
        }
    }
}
