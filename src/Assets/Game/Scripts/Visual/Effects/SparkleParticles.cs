/*
 * Animates a burst of sparkle sprites fanned around a point, each fading in and out over its own
 * random lifetime while all of them blink together. Awake builds the sprite pool from one
 * template. Play lays the sprites out and randomizes their timing, then starts Execute, which
 * advances them every frame. When no sprite is waiting or animating, Execute either hands the
 * object back through the IStorable given to Init or, when configured, deactivates it.
 */
using System.Collections;
using Assets.Utilities.Pool;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Effects
{
    public class SparkleParticles : MonoBehaviour, IPoolableGameObject
    {
        [SerializeField]
        private bool _playOnEnable;
        [SerializeField]
        private bool _playOnlyOnFirstEnable;
        [SerializeField]
        private bool _disableWhenFinished;
        [SerializeField]
        private SpriteRenderer _sparkle;
        [SerializeField]
        private int _numberOfSparkles;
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
        private float _minSpawnDelay;
        [SerializeField]
        private float _maxSpawnDelay;
        [SerializeField]
        private float _angleSpread = 2.0f;
        [SerializeField]
        private float _blinkStateDuration = 0.1f;
        
        /// <summary>
        /// Parallel per-sparkle arrays, all sized _numberOfSparkles in Awake and indexed together;
        /// slot 0 holds the serialized template itself.
        /// </summary>
        private SpriteRenderer[] _sparkleSprites;
        private float[] _lifeTime;
        private float[] _time;
        private float[] _spawnDelay;
        private Coroutine _coroutine;
        private IStorable _storable;
        /// <summary>
        /// Set true at the end of Awake so the OnEnable that follows it can tell the first enable
        /// from later ones.
        /// </summary>
        private bool _initialEnable = false;

        public void Init(IStorable storable)
        {
            _storable = storable;
        }

        public void Deinit()
        {
        }

        /// <summary>
        /// Stops any running pass and re-randomizes every sparkle, so calling it again restarts the
        /// effect instead of layering a second pass over it.
        /// </summary>
        public void Play(Vector3 position)
        {
            if (_coroutine != null)
            {
                StopCoroutine(_coroutine);
            }

            this.gameObject.transform.position = position;
            
            float stepAngle = 360f / _sparkleSprites.Length;
            // Centers the fan on straight up: with 4 sparkles, stepAngle is 90 and the offset is
            // 1.5, so indices 0 to 3 get 135, 45, -45 and -135 degrees before jitter.
            float centeringOffset = (_sparkleSprites.Length / 2f - 0.5f);

            for (var i = 0; i < _sparkleSprites.Length; i++)
            {
                _sparkleSprites[i].gameObject.SetActiveSafe(false);
                _sparkleSprites[i].transform.localScale = new Vector3(Random.Range(_minScale, _maxScale), Random.Range(_minScale, _maxScale), 1f);
                // Rotates an upward vector of random length about z by the fan angle plus up to
                // ±_angleSpread degrees of jitter.
                _sparkleSprites[i].transform.localPosition = Quaternion.Euler(0f, 0f, (Random.Range(-_angleSpread, _angleSpread)  - stepAngle * (i - centeringOffset))) * (new Vector3(0f, Random.Range(_minRange, _maxRange)));
                _lifeTime[i] = Random.Range(_minLifeTime, _maxLifeTime);
                _time[i] = 0f;
                _spawnDelay[i] = Random.Range(_minSpawnDelay, _maxSpawnDelay);
            }

            _coroutine = StartCoroutine(Execute());
        }
        
        /// <summary>
        /// Clones the template into slots 1 and up before reparenting and hiding the template in
        /// slot 0, so every sparkle starts as an inactive child.
        /// </summary>
        private void Awake()
        {
            _sparkleSprites = new SpriteRenderer[_numberOfSparkles];
            _lifeTime = new float[_numberOfSparkles];
            _time = new float[_numberOfSparkles];
            _spawnDelay = new float[_numberOfSparkles];

            for (var i = 1; i < _numberOfSparkles; i++)
            {
                var go = GameObject.Instantiate(_sparkle.gameObject);
                _sparkleSprites[i] = go.GetComponent<SpriteRenderer>();
                go.transform.SetParent(transform);
                go.SetActive(false);
            }

            _sparkleSprites[0] = _sparkle;
            _sparkle.transform.SetParent(transform);
            _sparkle.gameObject.SetActive(false);
            _initialEnable = true;
        }

        /// <summary>
        /// Clears the handle so a later Play does not try to stop a coroutine that has already been
        /// stopped here.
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

        /// <summary>
        /// With _playOnlyOnFirstEnable set, only the enable right after Awake plays; later enables
        /// return early, and the flag is already false.
        /// </summary>
        private void OnEnable()
        {
            if (_playOnEnable)
            {
                if (_playOnlyOnFirstEnable && !_initialEnable)
                {
                    return;
                }
                
                Play(this.gameObject.transform.position);
            }

            _initialEnable = false;
        }

        /// <summary>
        /// Each frame, a sparkle counts as live while its spawn delay is still positive or its time
        /// has not yet passed its lifetime. The loop keeps running until a frame has no live
        /// sparkles.
        /// </summary>
        private IEnumerator Execute()
        {
            var blinkOn = true;
            var blinkTimer = 0f;
            int toUpdateCounter;
            do
            {
                toUpdateCounter = 0;

                for (var i = 0; i < _sparkleSprites.Length; i++)
                {
                    var spawnTimeBefore = _spawnDelay[i];
                    _spawnDelay[i] -= Time.deltaTime;

                    if (_spawnDelay[i] > 0f)
                    {
                        toUpdateCounter++;
                        continue;
                    }
                    
                    // Activates a sparkle only on the frame its delay crosses zero from a
                    // non-negative value.
                    if (spawnTimeBefore >= 0f && _spawnDelay[i] <= 0f)
                    {
                        _sparkleSprites[i].gameObject.SetActiveSafe(true);
                    }

                    // Finished sparkles stay active but are not counted. On the frame time first
                    // passes the lifetime, the norm is clamped to 1, so alpha is left at 0.
                    if (_time[i] > _lifeTime[i])
                    {
                        continue;
                    }
                  
                    _time[i] += Time.deltaTime;

                    var lifetimeNorm = _time[i] / _lifeTime[i];
                    if (lifetimeNorm > 1f) lifetimeNorm = 1f;
                    // Fades in and out along a parabola: norm 0 and 1 give alpha 0, norm 0.5 gives
                    // 1, and norm 0.25 gives x = -0.5 and alpha 0.75.
                    var x = (lifetimeNorm - 0.5f) * 2f;
                    var alpha = (1 - x * x);

                    var color = _sparkleSprites[i].color;
                    // The shared blink state drops every sparkle to 15% of its fade alpha during
                    // the off phase.
                    color.a = alpha * (blinkOn? 1 : 0.15f);
                    _sparkleSprites[i].color = color;
                    toUpdateCounter++;
                }

                // Flips the blink phase once more than _blinkStateDuration seconds have gone by,
                // then restarts the timer from zero.
                blinkTimer += Time.deltaTime;
                if (blinkTimer > _blinkStateDuration)
                {
                    blinkTimer = 0f;
                    blinkOn = !blinkOn;
                }
                
                yield return new WaitForEndOfFrame();
            } while (toUpdateCounter > 0);
            
            // Waits one more frame after the last update before the object is released.
            yield return new WaitForEndOfFrame();
            _coroutine = null;

            // Pooled instances are always returned with Store; unpooled ones are disabled only
            // when _disableWhenFinished is set.
            if (_storable == null)
            {
                if (_disableWhenFinished)
                {
                    gameObject.SetActiveSafe(false);
                }
            }
            else
            {
                _storable.Store();
            }
        }
    }
}
