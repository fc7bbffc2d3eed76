/*
 * Plays a one-shot puff in which a ring of cloud sprites bursts outward from a point, slowing and
 * fading as it goes. Awake builds the cloud array from the _cloud template plus clones. Play gives
 * each cloud a random scale, spin, sprite, color, direction, range and lifetime, stored in
 * parallel arrays, and then restarts the Execute coroutine. Execute animates the clouds until each
 * has outlived its lifetime. The IStorable passed to Init decides the ending: with one the effect
 * calls Store, and without one it just deactivates.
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
    public class PoofCloudParticleEffect : MonoBehaviour, IPoolableGameObject
    {
        [SerializeField] private bool _playOnEnable;
        [SerializeField] private Color _defaultColor = Color.white;
        [SerializeField] private bool _randomizeHue = false;
        [SerializeField, Range(-1, 1)] private float _hueRandomRange = 0f;
        [SerializeField] SpriteRenderer _cloud;
        [SerializeField] Sprite[] _cloudSprites;
        [SerializeField] int _numberOfClouds;
        [SerializeField] float _startRange;
        [SerializeField] float _angleSpread = 2;
        [SerializeField] float _minRange;
        [SerializeField] float _maxRange;
        [SerializeField] float _minScale;
        [SerializeField] float _maxScale;
        [SerializeField] float _minLifeTime;
        [SerializeField] float _maxLifeTime;
        [SerializeField] private SoundEffect _soundEffect;

        /// <summary>
        /// Parallel arrays indexed by cloud; Play fills them, and Execute reads and advances them.
        /// </summary>
        private SpriteRenderer[] _sprites;
        private Vector3[] _direction;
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
            if(_soundEffect != null)
            {
                _soundEffect.Play();
            }
            gameObject.SetActiveSafe(true);

            // h, s and v stay zero unless hue randomizing is on, and they are only read in that
            // case.
            float h = 0f;
            float s = 0f;
            float v = 0f;
            if (_randomizeHue)
            {
                Color.RGBToHSV(color, out h, out s, out v);
            }

            // Replaying during an animation stops the old run first, so two coroutines never drive
            // the same clouds.
            if (_coroutine != null)
            {
                StopCoroutine(_coroutine);
            }

            transform.position = position;
            // Splits the circle evenly and centers the indices around zero. With 4 clouds,
            // angleOffset is 90 and offsetCoeff is 1.5, which gives angles of 135, 45, -45 and
            // -135 degrees plus up to _angleSpread of jitter.
            float angleOffset = 360f / _sprites.Length;
            float offsetCoeff = (_sprites.Length / 2f) - 0.5f;
            float hueDelta = Mathf.Abs(_hueRandomRange);
            for (int i = 0; i < _sprites.Length; i++)
            {
                float scale = Random.Range(_minScale, _maxScale);
                float angle = Random.Range(-_angleSpread, _angleSpread) - (angleOffset * (i - offsetCoeff));
                _sprites[i].gameObject.SetActiveSafe(false);
                _sprites[i].transform.localScale = new Vector3(scale, scale, 1f);
                _sprites[i].transform.localRotation = Quaternion.Euler(0f, 0f, Random.Range(0f, 360f));

                // d stays within the size of _hueRandomRange, and a negative range uses 1 - d so
                // the % 1 wrap shifts the hue down instead of up. For example, h 0.9 with d 0.2
                // gives 0.1 for a positive range and 0.7 for a negative one. Every cloud starts
                // from the same h, s and v, so the shifts don't add up across clouds.
                if(_randomizeHue && hueDelta > 0.01f)
                {
                    var d = Random.Range(0f, hueDelta);
                    if(_hueRandomRange < 0)
                    {
                        d = 1f - d;
                    }
                    color = Color.HSVToRGB((h + d) % 1f, s, v);
                }
                _sprites[i].color = color;
                _sprites[i].sprite = _cloudSprites[Random.Range(0, _cloudSprites.Length)];
                // Rotating world up by the cloud's angle gives its unit flight direction.
                _direction[i] = Quaternion.Euler(0f, 0f, angle) * Vector3.up;
                _range[i] = Random.Range(_minRange, _maxRange);
                _lifeTime[i] = Random.Range(_minLifeTime, _maxLifeTime);
                _time[i] = 0f;
            }

            _coroutine = StartCoroutine(Execute());
        }

        private void Awake()
        {
            _sprites = new SpriteRenderer[_numberOfClouds];
            _direction = new Vector3[_numberOfClouds];
            _range = new float[_numberOfClouds];
            _lifeTime = new float[_numberOfClouds];
            _time = new float[_numberOfClouds];

            // Slot 0 is the template itself, so only _numberOfClouds - 1 clones are made.
            for (int i = 1; i < _numberOfClouds; i++)
            {
                var cloud = Object.Instantiate(_cloud.gameObject);
                _sprites[i] = cloud.GetComponent<SpriteRenderer>();
                cloud.transform.SetParent(transform);
                cloud.SetActive(false);
            }

            _sprites[0] = _cloud;
            _cloud.transform.SetParent(transform);
            _cloud.gameObject.SetActive(false);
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
                Play(transform.position);
            }
        }

        private IEnumerator Execute()
        {
            // Clouds are switched back on here, after Play has placed and colored them.
            for (int i = 0; i < _sprites.Length; i++)
            {
                _sprites[i].gameObject.SetActiveSafe(true);
            }

            int toUpdateCounter;
            do
            {
                toUpdateCounter = 0;
                for (int i = 0; i < _sprites.Length; i++)
                {
                    // Clouds past their lifetime are skipped and not counted, which is what lets
                    // the loop end.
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

                    // Quartic ease-out, 1 - (t - 1)^4. At half life tt is -0.5, so easeOut is
                    // 0.9375: the cloud has covered about 94% of its path and its alpha is already
                    // down to 0.0625.
                    var tt = t - 1f;
                    var easeOut = 1f - (tt * tt * tt * tt);
                    var position = _direction[i] * Mathf.Lerp(_startRange, _range[i], easeOut);
                    // A tiny z offset taken from height gives overlapping clouds a depth order
                    // based on their y position.
                    position.z += position.y * 0.0001f;
                    _sprites[i].transform.localPosition = position;

                    var c = _sprites[i].color;
                    c.a = 1f - easeOut;
                    _sprites[i].color = c;

                    toUpdateCounter++;
                }
                yield return new WaitForEndOfFrame();
            }
            while (toUpdateCounter > 0);

            // One more frame after the last update, so the fully faded state is drawn before the
            // object is stored or hidden.
            yield return new WaitForEndOfFrame();

            _coroutine = null;

            if(_storable == null)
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
