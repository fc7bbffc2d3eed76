/*
 * Plays a celebration in stages at a point: a light spot flashes on its own, then a ring expands
 * and fades while sparkles fly outward with changing hue and blinking alpha. Play gives each
 * sparkle a random scale, starting hue, direction, range and lifetime, stored in parallel arrays,
 * then hides the parts and restarts Execute, which runs the stages in order. Every sparkle takes
 * its saturation and value from _offsetColor, which Awake splits into _h, _s and _v once. When
 * every sparkle has finished, the object is passed to the IStorable from Init, or deactivated if
 * there is none.
 */
using Assets.Game.Scripts.Audio;
using Assets.Utilities.Pool;
using Assets.Utilities.Types.Extensions;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Effects
{
    [DisallowMultipleComponent]
    public class PuzzleFinishedEffect : MonoBehaviour, IPoolableGameObject
    {
        [SerializeField] private bool _playOnEnable; 
        [Header("Model")]
        [SerializeField] SpriteRenderer _lightSpot;
        [SerializeField] float _lightSpotVisibilityDuration;
        [Header("Ring")]
        [SerializeField] SpriteRenderer _ring;
        [SerializeField] float _ringStartScale;
        [SerializeField] float _ringEndScale;
        [SerializeField] float _ringLifeTime;
        [Header("Sparkles")]
        [SerializeField] SpriteRenderer _sparkle;
        [SerializeField] Color _offsetColor;
        [SerializeField] float _hueShiftSpeed;
        [SerializeField] int _numberOfSparkles;
        [SerializeField] float _startRange;
        [SerializeField] float _angleSpread = 2;
        [SerializeField] float _minRange;
        [SerializeField] float _maxRange;
        [SerializeField] float _minScale;
        [SerializeField] float _maxScale;
        [SerializeField] float _minLifeTime;
        [SerializeField] float _maxLifeTime;
        [SerializeField] float _blinkStateDuration = 0.1f;

        private SpriteRenderer[] _sparkles;
        private float[] _hue;
        private Vector3[] _direction;
        private float[] _range;
        private float[] _lifeTime;
        private float[] _time;
        private Coroutine _coroutine;
        private IStorable _storable;

        /// <summary>
        /// HSV of _offsetColor; only _s and _v are used, because each sparkle supplies its own hue.
        /// </summary>
        private float _h;
        private float _s;
        private float _v;

        public void Init(IStorable storable)
        {
            _storable = storable;
        }

        public void Deinit()
        {
        }

        public void Play(Vector3 position)
        {
            if(_coroutine != null)
            {
                StopCoroutine(_coroutine);
            }

            transform.position = position;
            // Spreads the sparkles evenly around the circle as in the cloud effect; with 6
            // sparkles the base angles are 150, 90, 30, -30, -90 and -150 degrees before jitter.
            float angleOffset = 360f / _sparkles.Length;
            float offsetCoeff = (_sparkles.Length / 2f) - 0.5f;
            for (int i = 0; i < _sparkles.Length; i++)
            {
                _sparkles[i].gameObject.SetActiveSafe(false);
                // The x and y scales are drawn separately, so sparkles come out stretched by
                // different amounts.
                _sparkles[i].transform.localScale = new Vector3(Random.Range(_minScale, _maxScale), Random.Range(_minScale, _maxScale), 1f);
                _hue[i] = Random.Range(0f, 1f);
                _direction[i] = Quaternion.Euler(0f, 0f, Random.Range(-_angleSpread, _angleSpread) - (angleOffset * (i - offsetCoeff))) * Vector3.up;
                _range[i] = Random.Range(_minRange, _maxRange);
                _lifeTime[i] = Random.Range(_minLifeTime, _maxLifeTime);
                _time[i] = 0f;
            }

            _ring.gameObject.SetActiveSafe(false);
            _lightSpot.gameObject.SetActiveSafe(false);

            _coroutine = StartCoroutine(Execute());
        }

        private void Awake()
        {
            _sparkles = new SpriteRenderer[_numberOfSparkles];
            _hue = new float[_numberOfSparkles];
            _direction = new Vector3[_numberOfSparkles];
            _range = new float[_numberOfSparkles];
            _lifeTime = new float[_numberOfSparkles];
            _time = new float[_numberOfSparkles];

            // Slot 0 is the template itself, so only _numberOfSparkles - 1 clones are made.
            for (int i = 1; i < _numberOfSparkles; i++)
            {
                var sparkle = Object.Instantiate(_sparkle.gameObject);
                _sparkles[i] = sparkle.GetComponent<SpriteRenderer>();
                sparkle.transform.SetParent(transform);
                sparkle.SetActive(false);
            }

            _sparkles[0] = _sparkle;
            _sparkle.transform.SetParent(transform);
            _sparkle.gameObject.SetActive(false);
            
            _ring.gameObject.SetActiveSafe(false);
            _lightSpot.gameObject.SetActiveSafe(false);

            Color.RGBToHSV(_offsetColor, out _h, out _s, out _v);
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
                Play(transform.position);
            }
        }

        private IEnumerator Execute()
        {
            _lightSpot.gameObject.SetActiveSafe(true);
            // The light spot stage runs alone for _lightSpotVisibilityDuration seconds before the
            // ring and sparkles start.
            yield return new WaitForSeconds(_lightSpotVisibilityDuration);
            _lightSpot.gameObject.SetActiveSafe(false);

            for (int i = 0; i < _sparkles.Length; i++)
            {
                _sparkles[i].gameObject.SetActiveSafe(true);
            }

            // The ring restarts fully opaque at _ringStartScale, and ringColor keeps the white
            // base whose alpha is lowered each frame.
            Color ringColor = _ring.color = Color.white;
            _ring.transform.localScale = new Vector3(_ringStartScale, _ringStartScale, 1f);
            _ring.gameObject.SetActiveSafe(true);

            bool blinkOn = true;
            float blinkTimer = 0f;
            var tRing = 0f;

            int toUpdateCounter;
            do
            {
                // The ring is timed separately from the sparkles: once tRing passes _ringLifeTime
                // the ring is hidden and this block is skipped. Only sparkles count toward
                // toUpdateCounter, so the ring's lifetime doesn't lengthen the loop.
                if (tRing < _ringLifeTime)
                {
                    tRing += Time.deltaTime;

                    var t = tRing / _ringLifeTime;
                    if(t < 1f)
                    {
                        ringColor.a = 1f - t;
                        _ring.color = ringColor;
                        var scale = Mathf.Lerp(_ringStartScale, _ringEndScale, t);
                        _ring.transform.localScale = new Vector3(scale, scale, 1f);
                    }
                    else
                    {
                        _ring.gameObject.SetActiveSafe(false);
                    }
                }

                toUpdateCounter = 0;
                for (int i = 0; i < _sparkles.Length; i++)
                {
                    if (_time[i] > _lifeTime[i])
                    {
                        continue;
                    }

                    _time[i] += Time.deltaTime;
                    
                    var t = _time[i] / _lifeTime[i];
                    if(t > 1f)
                    {
                        t = 1;
                    }

                    var tt = t - 1f;
                    var easeOut = 1f - (tt * tt * tt * tt);
                    var position = _direction[i] * Mathf.Lerp(_startRange, _range[i], easeOut);
                    _sparkles[i].transform.localPosition = position;

                    // Alpha follows a bell curve over the lifetime, 1 - (2t - 1)^2: 0 at the
                    // start, 1 at half life and 0 at the end; for example, t 0.25 gives 0.75.
                    var centeredT = (t - 0.5f) * 2f;
                    var alpha = 1f - (centeredT * centeredT);
                    _hue[i] += Time.deltaTime * _hueShiftSpeed;
                    // Wraps the hue back into 0..1; for example, 0.98 plus a 0.05 step becomes
                    // 0.03.
                    if(_hue[i] > 1f)
                    {
                        _hue[i] = _hue[i] - 1f;
                    }
                    var color = Color.HSVToRGB(_hue[i], _s, _v);
                    // During off phases the blink dims every sparkle to 15% of its bell-curve
                    // alpha.
                    color.a = alpha * (blinkOn ? 1f : 0.15f);
                    _sparkles[i].color = color;

                    toUpdateCounter++;
                }

                blinkTimer += Time.deltaTime;
                // All sparkles blink together, switching every _blinkStateDuration seconds; the
                // timer restarts at zero, so any extra time past the limit is dropped.
                if(blinkTimer > _blinkStateDuration)
                {
                    blinkTimer = 0f;
                    blinkOn = !blinkOn;
                }

                yield return new WaitForEndOfFrame();
            }
            while (toUpdateCounter > 0);

            // One extra frame, so the final sparkle state is shown before the object is stored or
            // hidden.
            yield return new WaitForEndOfFrame();

            _coroutine = null;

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
