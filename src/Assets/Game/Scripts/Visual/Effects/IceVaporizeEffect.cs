/*
 * Plays a burst: a circle sprite that quickly grows and disappears, plus a ring of cloud sprites
 * that fly outward from a point while stretching, recolouring and fading. Play resets the circle
 * and lays the clouds out evenly around a random starting angle. It derives each cloud's sprite,
 * travel range and lifetime from how far its direction points upward, then starts the Execute
 * coroutine and an optional sound. Execute advances every cloud and the circle each frame until
 * all clouds expire, then returns the effect to the pool passed through Init or deactivates it.
 * With _playOnEnable set, enabling the object plays the effect at its current position.
 */
using System.Collections;
using Assets.Game.Scripts.Audio;
using Assets.Utilities.Pool;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Effects {
    [DisallowMultipleComponent]
    public class IceVaporizeEffect : MonoBehaviour, IPoolableGameObject {
        [SerializeField] private bool _playOnEnable = default;
        [Header("Circle")]
        [SerializeField] private SpriteRenderer _circle;
        [SerializeField] private float _circleLifeTime = 0.1f;
        [Header("Clouds")]
        [SerializeField] private Color _startColor = Color.white;
        [SerializeField] private Gradient _colorRange = default;
        /// <summary>
        /// Random offset added to each cloud's upward factor before clamping, so sprite choice,
        /// range and lifetime vary between clouds with the same direction.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float _overallVariation = 0.2f;
        /// <summary>
        /// Each cloud's range is multiplied by a random factor in 1 ± this value.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float _rangeSpread = 0.2f;
        [SerializeField] private SpriteRenderer _cloud;
        [SerializeField] private Sprite[] _cloudSprites = default;
        [SerializeField] private int _numberOfClouds = default;
        [SerializeField] private float _maxCircleScale = 2f;
        [SerializeField, Range(0.5f, 3f)] private float _xScaleMultiplier = 1f;
        [SerializeField] private float _angleSpread = 2f;
        [SerializeField] private float _startRange;
        [SerializeField] private float _minRange;
        [SerializeField] private float _maxRange;
        [SerializeField] private float _minScale;
        [SerializeField] private float _maxScale;
        /// <summary>
        /// Vertical stretch: clouds start with their y scale multiplied by this in Play, and
        /// Execute starts them at (1 + _speedScale) times the base scale, easing back to it.
        /// </summary>
        [SerializeField] private float _speedScale;
        [SerializeField] private float _minLifeTime;
        [SerializeField] private float _maxLifeTime;
        [SerializeField] private SoundEffect _soundEffect;

        private SpriteRenderer[] _sprites;
        private Vector3[] _direction;
        private float[] _scale;
        private float[] _range;
        private float[] _lifeTime;
        private float[] _time;
        /// <summary>
        /// Per-cloud colour sampled once from _colorRange in Play; Execute blends from _startColor
        /// toward it.
        /// </summary>
        private Color[] _targetColors;
        private Coroutine _coroutine;
        private IStorable _storable;

        public void Init(IStorable storable) {
            _storable = storable;
        }

        public void Deinit() { }

        /// <summary>
        /// The circle is reset and shown before any running coroutine is stopped, so calling Play
        /// mid-burst restarts both the circle and the clouds.
        /// </summary>
        public void Play(Vector3 position) {
            _circle.transform.localScale = Vector3.one;
            _circle.gameObject.SetActiveSafe(true);
            gameObject.SetActiveSafe(true);

            if(_coroutine != null) {
                StopCoroutine(_coroutine);
            }

            transform.position = position;

            // Example: with 6 clouds, degreesPerSprite is 60 and half is 2.5, so offsets run from
            // +150 to -150 degrees in 60-degree steps around the random base angle, before jitter.
            var degreesPerSprite = 360f / _sprites.Length;
            var half = _sprites.Length / 2f - 0.5f;
            var degrees = Random.Range(0f, 360f);

            for(var i = 0; i < _sprites.Length; i++) {
                var scale = Random.Range(_minScale, _maxScale);
                var angle = degrees + Random.Range(-_angleSpread, _angleSpread) - degreesPerSprite * (i - half);
                var rotation = Quaternion.Euler(0f, 0f, angle);

                _sprites[i].gameObject.SetActiveSafe(false);
                _sprites[i].transform.localScale = new Vector3(scale, scale * _speedScale, 1f);
                _sprites[i].transform.localRotation = rotation;
                _sprites[i].color = _startColor;

                // 0 when the cloud points straight down, 0.5 sideways and 1 straight up, plus
                // random variation, clamped to 0..1.
                var rotationRelationToGround = Mathf.Clamp01((Vector3.Dot(_sprites[i].transform.up, Vector3.up) + 1f) / 2f +
                                                             Random.Range(-_overallVariation, _overallVariation));
                // The factor picks a sprite by rounding: with 3 sprites a factor of 0.7 gives
                // round(1.4) = 1, so downward clouds take earlier entries.
                _sprites[i].sprite = _cloudSprites[Mathf.RoundToInt((_cloudSprites.Length - 1) * rotationRelationToGround)];
                _sprites[i].flipX = Random.Range(0f, 1f) > 0.5f;

                _direction[i] = rotation * Vector3.up;
                // Upward clouds travel further and live longer whenever _maxRange and _maxLifeTime
                // exceed their minimums.
                _range[i] = Mathf.Lerp(_minRange, _maxRange, rotationRelationToGround) *
                            Random.Range(1f - _rangeSpread, 1f + _rangeSpread);
                _scale[i] = scale;
                _lifeTime[i] = Mathf.Lerp(_minLifeTime, _maxLifeTime, rotationRelationToGround);
                _time[i] = 0f;

                _targetColors[i] = _colorRange.Evaluate(Random.Range(0f, 1f));
            }

            // The sound starts once per Play call, after the coroutine.
            _coroutine = StartCoroutine(Execute());
            if(_soundEffect != null) {
                _soundEffect.Play();
            }
        }

        /// <summary>
        /// Slot 0 reuses the serialized _cloud and the loop clones the rest, so _numberOfClouds
        /// must be at least 1.
        /// </summary>
        private void Awake() {
            _sprites = new SpriteRenderer[_numberOfClouds];
            _direction = new Vector3[_numberOfClouds];
            _range = new float[_numberOfClouds];
            _scale = new float[_numberOfClouds];
            _lifeTime = new float[_numberOfClouds];
            _time = new float[_numberOfClouds];
            _targetColors = new Color[_numberOfClouds];
            for(var i = 1; i < _numberOfClouds; i++) {
                var go = Instantiate(_cloud.gameObject);
                _sprites[i] = go.GetComponent<SpriteRenderer>();
                go.transform.SetParent(transform);
                go.SetActive(false);
            }

            _sprites[0] = _cloud;
            _cloud.transform.SetParent(transform);
            _cloud.gameObject.SetActive(false);
        }

        private void OnDisable() {
            if(_coroutine == null) {
                return;
            }

            StopCoroutine(_coroutine);
            _coroutine = null;
        }

        /// <summary>
        /// Play activates the object itself, so the effect can also be started from code while
        /// _playOnEnable is off.
        /// </summary>
        private void OnEnable() {
            if(!_playOnEnable) return;
            Play(transform.position);
        }

        private IEnumerator Execute() {
            for(var i = 0; i < _sprites.Length; i++) {
                _sprites[i].gameObject.SetActiveSafe(true);
            }

            var tCircle = 0f;
            int toUpdateCounter;
            do {
                toUpdateCounter = 0;
                for(var i = 0; i < _sprites.Length; i++) {
                    if(_time[i] > _lifeTime[i]) continue;
                    _time[i] += Time.deltaTime;
                    var t = _time[i] / _lifeTime[i];
                    if(t > 1f) t = 1f;

                    // Two stacked quadratic ease-outs: at t 0.5, easeOutQuad is 0.75, tt is -0.25
                    // and easeOut is 0.9375.
                    var easeOutQuad = 1 - (t - 1) * (t - 1);
                    var tt = easeOutQuad - 1;
                    var easeOut = 1 - tt * tt;

                    // The x scale is 0 at the start through easeOut and 0 at the end through (1 -
                    // t), so clouds are widest mid-life.
                    var easeXScale = _xScaleMultiplier * (1f - t);
                    // The cloud travels from _startRange to its own range along its direction,
                    // plus an upward drift of easeOutQuad squared that reaches one unit at the
                    // end.
                    _sprites[i].transform.localPosition = _direction[i] * Mathf.Lerp(_startRange, _range[i], easeOut) +
                                                          new Vector3(0f, easeOutQuad * easeOutQuad);
                    // tt is -1 at t 0, so the y scale starts stretched by (1 + _speedScale) and
                    // settles to the base scale as tt reaches 0.
                    _sprites[i].transform.localScale = new Vector3(_scale[i] * easeOut * easeXScale, _scale[i] * (1f + _speedScale * tt * tt * tt * tt), 1f);

                    var targetColor = Color.Lerp(_startColor, _targetColors[i], easeOutQuad);
                    // Alpha is 1 minus smoothstep of easeOutQuad and fades from 1 to 0; at
                    // easeOutQuad 0.75 it is 1 - 0.84375 = 0.15625.
                    targetColor.a = 1 + easeOutQuad * easeOutQuad * (2 * easeOutQuad - 3);
                    _sprites[i].color = targetColor;

                    toUpdateCounter++;
                }

                // The circle advances in the same frame loop, so its animation stops once every
                // cloud has finished.
                if(tCircle < _circleLifeTime) {
                    tCircle += Time.deltaTime;
                    var tCircleT = tCircle / _circleLifeTime;
                    if(tCircleT < 1) {
                        // Quadratic ease-out from scale 1 to _maxCircleScale over _circleLifeTime;
                        // once the normalized time reaches 1 the circle is hidden.
                        var scale = Mathf.Lerp(1f, _maxCircleScale, 1 - (tCircleT - 1) * (tCircleT - 1));
                        _circle.transform.localScale = new Vector3(scale, scale, 1f);
                    }
                    else {
                        _circle.gameObject.SetActiveSafe(false);
                    }
                }

                yield return new WaitForEndOfFrame();
            } while(toUpdateCounter > 0);

            // After one more frame the effect goes back to its pool, or hides itself when no pool
            // was given.
            yield return new WaitForEndOfFrame();

            _coroutine = null;
            if(_storable == null) {
                gameObject.SetActiveSafe(false);
            }
            else {
                _storable.Store();
            }
        }
    }
}
