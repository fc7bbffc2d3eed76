/*
 * Plays a looping charge-up effect around a point: a pulsing dot, a ring that keeps growing and
 * fading, and sparkles that appear on a random circle and fall in toward the centre. Awake builds
 * a fixed set of sparkle renderers and per-slot arrays of the same size. Play resets every slot
 * and restarts the Execute coroutine, which animates everything once per frame until a new Play or
 * OnDisable stops it. Sparkle slots are reused in turn, and a slot counts as idle whenever its
 * elapsed time is greater than its lifetime.
 */
using System.Collections;
using Assets.Utilities.Pool;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Effects
{
    [DisallowMultipleComponent]
    public class ChargeEffect : MonoBehaviour
    {
        [SerializeField]
        private bool _playOnEnable;
        [Header("Model")]
        [SerializeField]
        private SpriteRenderer _dot;
        [SerializeField]
        private float _dotPulseSpeed;
        [SerializeField]
        private float _dotScale = 1.0f;

        [Header("Ring")]
        [SerializeField]
        private SpriteRenderer _ring;
        [SerializeField]
        private float _ringStartScale;
        [SerializeField]
        private float _ringEndScale;
        [SerializeField]
        private float _ringScaleUpDuration;

        [Header("Sparkles")]
        [SerializeField]
        private SpriteRenderer _sparkle;
        [SerializeField]
        private int _numberOfSparkles;
        [SerializeField]
        private float _startRange;
        [SerializeField]
        private float _rangeVariation;
        [SerializeField]
        private float _minLifeTime;
        [SerializeField]
        private float _maxLifeTime;
        [SerializeField]
        private float _sparkleSpawnDelay;
        [SerializeField]
        private float _sparkleScale;
        /// <summary>
        /// Target Y scale a sparkle stretches to as it nears the centre; its X scale stays at the
        /// sparkle scale throughout.
        /// </summary>
        [SerializeField]
        private float _sparkleSpeedScale;

        /// <summary>
        /// Arrays indexed by sparkle slot, all sized to the sparkle count in Awake.
        /// </summary>
        private SpriteRenderer[] _sparkles;
        private Vector3[] _direction;
        private float[] _range;
        private float[] _lifeTime;
        /// <summary>
        /// Seconds since each slot spawned; a value greater than the slot's lifetime marks it idle.
        /// </summary>
        private float[] _time;
        private Coroutine _coroutine;
        private IStorable _storable;

        public float DotPulseSpeed { get => _dotPulseSpeed; set => _dotPulseSpeed = value; }
        public float DotScale { get => _dotScale; set => _dotScale = value; }
        public float RingEndScale { get => _ringEndScale; set => _ringEndScale = value; }
        public float RingScaleUpDuration { get => _ringScaleUpDuration; set => _ringScaleUpDuration = value; }
        public float SparkleSpawnDelay { get => _sparkleSpawnDelay; set => _sparkleSpawnDelay = value; }

        public void Init(IStorable storable)
        {
            _storable = storable;
        }

        public void Deinit()
        {

        }

        public void Play(Vector3 position)
        {
            if (_sparkles.Length == 0)
                return;

            // Stopping the running coroutine first keeps two Execute loops from animating the same
            // renderers at once.
            if (_coroutine != null)
                StopCoroutine(_coroutine);

            transform.position = position;
            for (int i = 0; i < _sparkles.Length; i++)
            {
                _sparkles[i].gameObject.SetActiveSafe(false);
                // Zero lifetime with float.MaxValue time marks every slot idle, so Execute skips
                // it when animating and may spawn into it straight away.
                _lifeTime[i] = 0.0f;
                _time[i] = float.MaxValue;
            }

            _ring.gameObject.SetActiveSafe(false);
            _dot.gameObject.SetActiveSafe(false);

            _coroutine = StartCoroutine(Execute());
        }

        private void Awake()
        {
            _sparkles = new SpriteRenderer[_numberOfSparkles];
            _direction = new Vector3[_numberOfSparkles];
            _range = new float[_numberOfSparkles];
            _lifeTime = new float[_numberOfSparkles];
            _time = new float[_numberOfSparkles];

            // Slot 0 reuses the template sparkle itself, so only the count minus one copies are
            // created; all are parented here so their local positions are relative to the effect
            // centre.
            for (int i = 1; i < _numberOfSparkles; i++)
            {
                var obj = Instantiate(_sparkle.gameObject);
                _sparkles[i] = obj.GetComponent<SpriteRenderer>();

                obj.transform.SetParent(transform);
                obj.SetActive(false);
            }
            _sparkles[0] = _sparkle;
            _sparkle.transform.SetParent(transform);
            _sparkle.gameObject.SetActive(false);

            _ring.gameObject.SetActiveSafe(false);
            _dot.gameObject.SetActiveSafe(false);
        }

        private void OnDisable()
        {
            if (_coroutine == null)
                return;

            StopCoroutine(_coroutine);
            _coroutine = null;
        }

        private void OnEnable()
        {
            if (_playOnEnable)
                Play(transform.position);
        }

        /// <summary>
        /// Loops forever, one step per frame; it ends only when StopCoroutine is called from Play
        /// or OnDisable.
        /// </summary>
        private IEnumerator Execute()
        {
            var dotColor = _dot.color = Color.white;
            _dot.gameObject.SetActiveSafe(true);

            var ringColor = _ring.color = Color.white;
            _ring.transform.localScale = new Vector3(_ringStartScale, _ringStartScale, 1.0f);
            _ring.gameObject.SetActiveSafe(true);

            int nextIdx = 0;
            float spawnDelay = Random.Range(0.0f, _sparkleSpawnDelay);

            while (true)
            {
                // Alpha swings between 0.5 and 1.0 around 0.75 at the pulse speed.
                dotColor.a = Mathf.Sin(Time.time * _dotPulseSpeed) * 0.25f + 0.75f;
                _dot.color = dotColor;
                _dot.transform.localScale = new Vector3(_dotScale, _dotScale, 1.0f);

                // Ring phase runs from 0 to 1 every duration seconds of global time; e.g. duration
                // 2 at time 5 gives 0.5, so the scale is halfway from start to end and alpha is
                // 0.5.
                var ringTime = (Time.time % _ringScaleUpDuration) / _ringScaleUpDuration;
                var ringScale = Mathf.Lerp(_ringStartScale, _ringEndScale, ringTime);
                ringColor.a = 1.0f - ringTime;
                _ring.transform.localScale = new Vector3(ringScale, ringScale, 1.0f);
                _ring.color = ringColor;

                spawnDelay -= Time.deltaTime;
                // A spawn needs both an elapsed delay and an idle next slot; if that slot is still
                // alive the delay stays at or below zero, so the spawn happens on the first frame
                // the slot frees.
                if (spawnDelay <= 0 && _time[nextIdx] > _lifeTime[nextIdx])
                {
                    var rot = Quaternion.Euler(0.0f, 0.0f, Random.Range(0.0f, 360.0f));
                    _direction[nextIdx] = rot * Vector3.up;
                    // Start distance is the base range plus or minus up to the variation, along a
                    // random angle.
                    _range[nextIdx] = _startRange + Random.Range(-_rangeVariation, _rangeVariation);
                    _lifeTime[nextIdx] = Random.Range(_minLifeTime, _maxLifeTime);
                    _time[nextIdx] = 0.0f;

                    _sparkles[nextIdx].transform.localPosition = _direction[nextIdx] * _range[nextIdx];
                    _sparkles[nextIdx].transform.localRotation = rot;
                    _sparkles[nextIdx].transform.localScale = new Vector3(_sparkleScale, _sparkleScale, 1.0f);
                    _sparkles[nextIdx].gameObject.SetActiveSafe(true);

                    // Wraps the index so slots are reused in order.
                    if (++nextIdx >= _sparkles.Length)
                        nextIdx = 0;

                    spawnDelay = Random.Range(0.0f, _sparkleSpawnDelay);
                }

                for (int i = 0; i < _sparkles.Length; i++)
                {
                    if (_time[i] > _lifeTime[i])
                        continue;

                    _time[i] += Time.deltaTime;

                    var time = _time[i] / _lifeTime[i];
                    // Clamping to 1 on the last frame puts the sparkle exactly on the centre; once
                    // _time passes _lifeTime the slot is skipped above.
                    if (time >= 1.0f)
                    {
                        _sparkles[i].gameObject.SetActiveSafe(false);
                        time = 1.0f;
                    }

                    // Squared progress eases the motion: at t = 0.5 the sparkle sits at 0.75 of
                    // its range and a quarter of the way to its stretched Y scale.
                    var pow = time * time;
                    _sparkles[i].transform.localPosition = _direction[i] * ((1.0f - pow) * _range[i]);
                    _sparkles[i].transform.localScale = new Vector3(_sparkleScale, Mathf.Lerp(_sparkleScale, _sparkleSpeedScale, pow), 1.0f);

                    // Alpha follows 1 - (2t - 1)², which is 0 at spawn and at the end and 1 at
                    // mid-life; t = 0.25 gives 0.75.
                    var alphaTime = time * 2.0f - 1.0f;
                    var color = _sparkles[i].color;
                    color.a = 1.0f - alphaTime * alphaTime;
                    _sparkles[i].color = color;
                }

                // Each step waits for the end of the frame before the next one runs.
                yield return new WaitForEndOfFrame();
            }
        }
    }
}
