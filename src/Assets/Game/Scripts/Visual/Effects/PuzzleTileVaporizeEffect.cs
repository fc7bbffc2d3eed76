/*
 * Plays a one-shot burst made of three parts: a flash circle that grows, an optional ring that
 * expands and fades after the circle, and a set of cloud sprites that fly outward around a full
 * circle while fading from a start color to their own end colors. Awake builds the cloud sprites
 * once by cloning a template. Play then gives each cloud a random direction, range, size, lifetime
 * and hue, stored in parallel arrays indexed by cloud. The Execute coroutine reads those arrays
 * each frame until every cloud has lived out its lifetime. It then hands the object back through
 * the IStorable given to Init, or deactivates it when Init was never called.
 */
using Assets.Game.Scripts.Audio;
using Assets.Utilities.Pool;
using Assets.Utilities.Types.Extensions;
using JetBrains.Annotations;
using System.Collections;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Effects
{
    [DisallowMultipleComponent]
    public class PuzzleTileVaporizeEffect : MonoBehaviour, IPoolableGameObject
    {
        #region Serialized fields

        [SerializeField]
        private bool _playOnEnable;
        [SerializeField]
        private float _circleLifeTime = 0.1f;
        [SerializeField, Range(1, 3)]
        private float _maxCircleScale = 2;
        [SerializeField]
        private float _ringLifeTime = 0.1f;
        [SerializeField, Range(1, 3)]
        private float _maxRingScale = 2;

        [Header("Circle")]
        [SerializeField]
        private SpriteRenderer _circle;
        [Header("Ring")]
        [SerializeField]
        private bool _showRing;
        [SerializeField]
        private SpriteRenderer _ring;

        [SerializeField]
        private SpriteRenderer _cloud;
        [SerializeField]
        private Sprite[] _cloudSprites;
        [Header("Clouds")]
        [SerializeField]
        private Color _defaultStartColor = Color.white;
        [SerializeField]
        private Color _defaultEndColor = Color.white;
        [SerializeField, Range(0, 1)]
        private float _hueSpreadRangeForEndColor = 0.02f;
        [SerializeField]
        private float _angleSpread = 2;
        /// <summary>
        /// Sizes every per-cloud array and the set of sprites built in Awake; slot 0 reuses _cloud
        /// itself, so Awake makes only this count minus one clones.
        /// </summary>
        [SerializeField]
        private int _numberOfClouds;
        [SerializeField]
        private float _startRange;
        [SerializeField]
        private float _minRange;
        [SerializeField]
        private float _maxRange;
        /// <summary>
        /// Vertical offset added on top of the radial flight, reaching its full value as a cloud's
        /// eased progress reaches 1; a negative value pulls clouds downward.
        /// </summary>
        [SerializeField]
        private float _yDrag;
        [SerializeField]
        private float _minScale;
        [SerializeField]
        private float _maxScale;
        /// <summary>
        /// In Execute a cloud's height starts at its scale times one plus this value and eases down
        /// to its plain scale, giving extra vertical stretch early on.
        /// </summary>
        [SerializeField]
        private float _speedScale;
        [SerializeField]
        private float _minLifeTime;
        [SerializeField]
        private float _maxLifeTime;
        [SerializeField]
        private SoundEffect _soundEffect;
        #endregion

        #region Private fields

        /// <summary>
        /// Parallel per-cloud arrays: index i in each of them describes the same cloud sprite.
        /// </summary>
        private SpriteRenderer[] _sprites;
        private Vector3[] _direction;
        private float[] _scale;
        private float[] _range;
        private float[] _lifeTime;
        /// <summary>
        /// Elapsed seconds per cloud; Execute treats a cloud whose time has passed its lifetime as
        /// finished and skips it.
        /// </summary>
        private float[] _time;
        private Color _startColor;
        private Color[] _endColors;
        /// <summary>
        /// The running Execute coroutine, kept so Play and OnDisable can stop it; null when no
        /// burst is running.
        /// </summary>
        private Coroutine _coroutine;
        private IStorable _storable;

        #endregion

        #region Public interface

        /// <summary>
        /// Called by the pool with the store that Execute hands the object back to when a burst
        /// ends.
        /// </summary>
        public void Init([NotNull] IStorable storable)
        {
            _storable = storable;
        }

        public void Deinit()
        {
        }

        /// <summary>
        /// Restarts the burst at a world position. It stops any running coroutine, rerolls every
        /// cloud's parameters and starts Execute over, so calling it mid-burst discards that run's
        /// progress.
        /// </summary>
        public void Play(Vector3 position, Color startColor, Color endColor)
        {
            _startColor = startColor;
            _circle.transform.localScale = Vector3.one;
            _circle.gameObject.SetActiveSafe(true);
            if (_showRing)
            {
                _ring.color = Color.clear;
                _ring.transform.localScale = Vector3.one;
                _ring.gameObject.SetActiveSafe(true);
            }
            // The object must be active before StartCoroutine, because Unity cannot start a
            // coroutine on an inactive GameObject.
            gameObject.SetActiveSafe(true);
            if (_coroutine != null)
            {
                StopCoroutine(_coroutine);
            }

            transform.position = position;
            // Spreads the clouds evenly around the circle, centred on a random spin. With 4
            // clouds, delta is 90 and middle is 1.5, so clouds 0 to 3 sit at spin +135, +45, -45
            // and -135 degrees, each nudged by up to plus or minus _angleSpread.
            float delta = 360f / _sprites.Length;
            float middle = _sprites.Length / 2f - 0.5f;
            float spin = Random.Range(0f, 360f);

            Color.RGBToHSV(endColor, out float endH, out float endS, out float endV);

            for (int i = 0; i < _sprites.Length; i++)
            {
                float scale = Random.Range(_minScale, _maxScale);
                float angle = spin + Random.Range(-_angleSpread, _angleSpread) - delta * (i - middle);
                Quaternion rotation = Quaternion.Euler(0, 0, angle);

                // Hidden while being reset; Execute reactivates every cloud when it starts.
                _sprites[i].gameObject.SetActiveSafe(false);
                _sprites[i].transform.localScale = new Vector3(scale, scale * _speedScale, 1);
                _sprites[i].transform.localRotation = rotation;
                _sprites[i].color = _startColor;
                _sprites[i].sprite = _cloudSprites[Random.Range(0, _cloudSprites.Length)];

                // Local up rotated by the cloud's angle gives the direction the cloud flies in.
                _direction[i] = rotation * Vector3.up;
                _range[i] = Random.Range(_minRange, _maxRange);
                _scale[i] = scale;
                _lifeTime[i] = Random.Range(_minLifeTime, _maxLifeTime);
                _time[i] = 0;

                // Each cloud's end hue is jittered by up to plus or minus
                // _hueSpreadRangeForEndColor while keeping saturation and value; % 1 wraps a hue
                // above 1 back into range.
                _endColors[i] = Color.HSVToRGB((endH + Random.Range(-_hueSpreadRangeForEndColor, _hueSpreadRangeForEndColor)) % 1, endS, endV);
            }
            _coroutine = StartCoroutine(Execute());

            if (_soundEffect != null)
            {
                _soundEffect.Play();
            }
        }

        #endregion

        #region Monobehaviour callbacks

        /// <summary>
        /// Builds the cloud sprites once per instance; every later Play reuses them.
        /// </summary>
        private void Awake()
        {
            _sprites = new SpriteRenderer[_numberOfClouds];
            _direction = new Vector3[_numberOfClouds];
            _range = new float[_numberOfClouds];
            _scale = new float[_numberOfClouds];
            _lifeTime = new float[_numberOfClouds];
            _time = new float[_numberOfClouds];
            _endColors = new Color[_numberOfClouds];

            for (int i = 1; i < _numberOfClouds; i++)
            {
                GameObject cloud = Instantiate(_cloud.gameObject);
                _sprites[i] = cloud.GetComponent<SpriteRenderer>();
                cloud.transform.SetParent(transform);
                cloud.SetActive(false);
            }

            _sprites[0] = _cloud;
            _cloud.transform.SetParent(transform);
            _cloud.gameObject.SetActive(false);
        }

        /// <summary>
        /// Stopping the coroutine here means a burst cut short by deactivation never reaches the
        /// end of Execute, so that run neither stores nor deactivates the object.
        /// </summary>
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
                Play(transform.position, _defaultStartColor, _defaultEndColor);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Animates the clouds, the circle and the ring each frame, and ends only after every cloud
        /// is past its lifetime.
        /// </summary>
        private IEnumerator Execute()
        {
            for (int i = 0; i < _sprites.Length; i++)
            {
                _sprites[i].gameObject.SetActiveSafe(true);
            }

            float tCircle = 0;
            float tRing = 0;

            int toUpdateCounter;
            do
            {
                toUpdateCounter = 0;
                for (int i = 0; i < _sprites.Length; i++)
                {
                    // A finished cloud is skipped. The frame that pushes its time past the
                    // lifetime still runs with p clamped to 1, so the cloud is left in its final
                    // pose with zero alpha and is counted once more.
                    if (_time[i] > _lifeTime[i])
                    {
                        continue;
                    }

                    _time[i] += Time.deltaTime;

                    float p = _time[i] / _lifeTime[i];
                    if (p > 1)
                    {
                        p = 1;
                    }

                    // Chained ease-out curves built from p: inv = (1-p)^2, p2 = 1-(1-p)^2, inv2 =
                    // (1-p)^4, inv4 = (1-p)^8 and p4 = 1-(1-p)^4. At p = 0.5 these are 0.25, 0.75,
                    // 0.0625, about 0.0039 and 0.9375.
                    float inv = (p - 1) * (p - 1);
                    float p2 = 1 - inv;
                    float inv2 = (p2 - 1) * (p2 - 1);
                    float inv4 = inv2 * inv2;
                    float p4 = 1 - inv2;

                    _sprites[i].transform.localPosition = _direction[i] * Mathf.Lerp(_startRange, _range[i], 1 - inv4) + new Vector3(0, p2 * p2 * _yDrag);
                    // Width grows from 0 to 1.5 times the cloud's scale, while height starts at
                    // scale*(1+_speedScale) and settles at scale, so each cloud begins as a thin
                    // streak.
                    _sprites[i].transform.localScale = new Vector3(_scale[i] * p4 * 1.5f, _scale[i] * (1 + _speedScale * inv4), 1);
                    Color color = Color.Lerp(_startColor, _endColors[i], 1 - inv * inv);
                    // Alpha is 1 minus the smoothstep of p2 (3p2^2 - 2p2^3), so it falls from 1 at
                    // p = 0 to 0 at p = 1.
                    color.a = 1 + p2 * p2 * (2 * p2 - 3);
                    _sprites[i].color = color;

                    // Counts the clouds still animating this frame; the loop exits on the first
                    // frame that finds none.
                    toUpdateCounter++;
                }

                // Circle and ring run one after the other, not together: the ring advances only
                // once the circle's time is used up. The circle grows with an ease-out from 1 to
                // _maxCircleScale, then hides.
                if (tCircle < _circleLifeTime)
                {
                    tCircle += Time.deltaTime;
                    float t = tCircle / _circleLifeTime;
                    if (t < 1)
                    {
                        float scale = Mathf.Lerp(1, _maxCircleScale, 1 - (t - 1) * (t - 1));
                        _circle.transform.localScale = new Vector3(scale, scale, 1);
                    }
                    else
                    {
                        _circle.gameObject.SetActiveSafe(false);
                    }
                }
                else if (_showRing && tRing < _ringLifeTime)
                {
                    // The ring grows linearly to _maxRingScale while its alpha falls as (1-t)^2,
                    // then hides.
                    tRing += Time.deltaTime;
                    float t = tRing / _ringLifeTime;
                    if (t < 1)
                    {
                        _ring.color = new Color(1, 1, 1, (t - 1) * (t - 1));
                        float scale = Mathf.Lerp(1, _maxRingScale, t);
                        _ring.transform.localScale = new Vector3(scale, scale, 1);
                    }
                    else
                    {
                        _ring.gameObject.SetActiveSafe(false);
                    }
                }

                yield return new WaitForEndOfFrame();
            }
            while (toUpdateCounter > 0);

            // One more frame passes after the last update before the object is released.
            yield return new WaitForEndOfFrame();
            _coroutine = null;

            // Without a store from Init the effect only deactivates itself; otherwise Store is
            // called.
            if (_storable == null)
            {
                gameObject.SetActiveSafe(false);
            }
            else
            {
                _storable.Store();
            }
        }
        #endregion
    }
}
