/*
 * Plays a one-shot cherry pickup: the cherry sprite shows for a set time, then a ring expands and
 * fades while a fixed set of sparkle sprites fly outward, blink and fade. Awake builds the sparkle
 * sprites and their per-sparkle arrays once. Play re-randomises every sparkle's scale, direction,
 * range and lifetime, hides the ring and cherry, and restarts the Execute coroutine, which owns
 * all animation. Once no sparkle is still animating, the object either deactivates itself or, if
 * Init supplied an IStorable, is handed back through Store().
 */
using System;
using System.Collections;
using Assets.Game.Scripts.Audio;
using Assets.Utilities.Pool;
using Assets.Utilities.Types.Extensions;
using UnityEngine;
using UnityEngine.Rendering;

namespace Assets.Game.Scripts.Visual.Effects
{
    [DisallowMultipleComponent]
    public class CherryCollectEffect : MonoBehaviour, IPoolableGameObject
    {
        [SerializeField]
        private bool _playOnEnable;

        [Header("Model")]
        [SerializeField]
        private SpriteRenderer _cherry;
        [SerializeField]
        private float _cherryVisibilityDuration;

        [Header("Ring")]
        [SerializeField]
        private SpriteRenderer _ring;
        [SerializeField]
        private float _ringStartScale;
        [SerializeField]
        private float _ringEndScale;
        [SerializeField]
        private float _ringLifeTime;

        [Header("Sparkles")]
        [SerializeField]
        private SpriteRenderer _sparkle;
        [SerializeField]
        private int _numberOfLeafs;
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
        private float _minLifeTime;
        [SerializeField]
        private float _maxLifeTime;
        [SerializeField]
        float _angleSpread = 2f;

        [SerializeField]
        float _blinkStateDuration = 0.1f;

        [SerializeField]
        private SoundEffect _soundEffect;

        /// <summary>
        /// Parallel per-sparkle arrays, all sized _numberOfLeafs in Awake and indexed together;
        /// _time counts seconds since the sparkles appeared and is compared with _lifeTime to
        /// decide whether a sparkle still animates.
        /// </summary>
        private SpriteRenderer[] _sprites;
        private Vector3[] _direction;
        private float[] _range;
        private float[] _lifeTime;
        private float[] _time;
        private Coroutine _coroutine;
        private IStorable _storable;

        /// <summary>
        /// Optional; when left null the effect deactivates itself on completion instead of calling
        /// Store().
        /// </summary>
        public void Init(IStorable storable)
        {
            _storable = storable;
        }

        public void Deinit() { }

        public void Play(Vector3 position)
        {
            if (_soundEffect != null)
            {
                _soundEffect.Play();
            }

            // Restarting mid-animation stops the old coroutine first, so two Execute loops never
            // write the same sprites at once.
            if (_coroutine != null)
            {
                StopCoroutine(_coroutine);
            }

            transform.position = position;

            // Sparkles are spaced evenly around a full circle, symmetric about straight up: with 4
            // sparkles spreadAngle is 90 and midIndex 1.5, so indices 0 to 3 get -90*(i-1.5) =
            // 135, 45, -45 and -135 degrees before the random ±_angleSpread jitter.
            var spreadAngle = 360f / _sprites.Length;
            var midIndex = (_sprites.Length / 2f) - 0.5f;

            for (var i = 0; i < _sprites.Length; ++i)
            {
                _sprites[i].gameObject.SetActiveSafe(false);
                // X and Y scales are drawn separately, so a sparkle can come out stretched.
                _sprites[i].transform.localScale = new Vector3(UnityEngine.Random.Range(_minScale, _maxScale), UnityEngine.Random.Range(_minScale, _maxScale), 1);
                _direction[i] = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(-_angleSpread, _angleSpread) - spreadAngle * (i - midIndex)) * Vector3.up;
                _range[i] = UnityEngine.Random.Range(_minRange, _maxRange);
                _lifeTime[i] = UnityEngine.Random.Range(_minLifeTime, _maxLifeTime);
                _time[i] = 0;
            }

            _ring.gameObject.SetActiveSafe(false);
            _cherry.gameObject.SetActiveSafe(false);

            _coroutine = StartCoroutine(Execute());
        }

        private void Awake()
        {
            // _numberOfLeafs must be at least 1, because slot 0 is always filled with the template
            // sparkle itself; slots from 1 upward get clones of it parented under this object.
            _sprites = new SpriteRenderer[_numberOfLeafs];
            _direction = new Vector3[_numberOfLeafs];
            _range = new float[_numberOfLeafs];
            _lifeTime = new float[_numberOfLeafs];
            _time = new float[_numberOfLeafs];

            for (var i = 1; i < _numberOfLeafs; ++i)
            {
                var sparkle = Instantiate(_sparkle.gameObject);
                _sprites[i] = sparkle.GetComponent<SpriteRenderer>();
                sparkle.transform.SetParent(transform);
                sparkle.SetActive(false);
            }

            _sprites[0] = _sparkle;

            _sparkle.transform.SetParent(transform);
            _sparkle.gameObject.SetActive(false);

            _ring.gameObject.SetActiveSafe(false);
            _cherry.gameObject.SetActiveSafe(false);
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
            // The cherry shows alone first; sparkles and ring start only after
            // _cherryVisibilityDuration has passed.
            _cherry.gameObject.SetActiveSafe(true);
            yield return new WaitForSeconds(_cherryVisibilityDuration);
            _cherry.gameObject.SetActiveSafe(false);

            for (var i = 0; i < _sprites.Length; ++i)
            {
                _sprites[i].gameObject.SetActiveSafe(true);
            }

            var ringColor = _ring.color = Color.white;
            _ring.transform.localScale = new Vector3(_ringStartScale, _ringStartScale, 1f);

            _ring.gameObject.SetActiveSafe(true);

            var blinkOn = true;
            var blinkTimer = 0f;

            var tRing = 0f;
            int toUpdateCounter;

            do
            {
                // The ring runs on its own clock, fading alpha from 1 to 0 while scaling from
                // start to end scale, and hides once its progress reaches 1; it does not keep the
                // loop alive, which ends only when no sparkle was updated this frame.
                if (tRing < _ringLifeTime)
                {
                    tRing += Time.deltaTime;

                    var t = tRing / _ringLifeTime;

                    if (t < 1f)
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

                for (var i = 0; i < _sprites.Length; i++)
                {
                    // A sparkle whose time has passed its lifetime is skipped and not counted; on
                    // its last updated frame progress is clamped to 1, leaving it at full range
                    // with alpha 0.
                    if (_time[i] > _lifeTime[i])
                    {
                        continue;
                    }

                    _time[i] += Time.deltaTime;

                    var v = _time[i] / _lifeTime[i];
                    if (v > 1f)
                    {
                        v = 1f;
                    }

                    float tt = v - 1;
                    // Quartic ease-out, 1-(v-1)^4, moves fast early and settles, e.g. v=0.5 gives
                    // 1-0.0625 = 0.9375 of the way from _startRange to the sparkle's own range.
                    var easeOut = 1f - tt * tt * tt * tt;

                    _sprites[i].transform.localPosition = _direction[i] * Mathf.Lerp(_startRange, _range[i], easeOut);
                    // Alpha follows a parabola over the lifetime: 0 at v=0 and v=1, full at v=0.5,
                    // e.g. v=0.25 gives centeredT -0.5 and alpha 0.75.
                    var centeredT = (v - 0.5f) * 2f;
                    var alpha = 1f - (centeredT * centeredT);

                    var color = _sprites[i].color;
                    // In the blink-off state alpha is cut to 15% rather than hidden.
                    color.a = alpha * (blinkOn ? 1f : 0.15f);

                    _sprites[i].color = color;

                    toUpdateCounter++;
                }

                blinkTimer += Time.deltaTime;
                // The blink state flips every _blinkStateDuration seconds; resetting the timer to
                // 0 drops any overshoot, so each period runs slightly longer than set.
                if (blinkTimer > _blinkStateDuration)
                {
                    blinkTimer = 0f;
                    blinkOn = !blinkOn;
                }

                yield return new WaitForEndOfFrame();
            }
            while (toUpdateCounter > 0);

            yield return new WaitForEndOfFrame();
            // _coroutine is cleared before release so a later Play or OnDisable does not try to
            // stop a finished coroutine.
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
