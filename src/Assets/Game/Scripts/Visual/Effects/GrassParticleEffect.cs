/*
 * Plays a one-shot burst of leaf sprites that fan out upward from a point, ease to a stop, sink by
 * a fixed distance and shrink away. Awake builds one renderer per leaf plus parallel arrays of
 * per-leaf direction, range, scale, lifetime and elapsed time. Play randomizes these and restarts
 * the Execute coroutine, which advances every leaf each frame until all have outlived their
 * lifetimes. A pool may pass an IStorable through Init; at the end the effect is stored there, or
 * simply deactivated when none was given.
 */
using System.Collections;
using Assets.Utilities.Pool;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Effects {
    [DisallowMultipleComponent]
    public class GrassParticleEffect : MonoBehaviour, IPoolableGameObject {
        [SerializeField] private Sprite[] _leafSprites = default;
        [SerializeField] private SpriteRenderer _leaf = default;
        [SerializeField] private int _numberOfLeafs = default;
        /// <summary>
        /// Half-width of the leaf fan in degrees around straight up; leaves sit at the centres of
        /// equal slices, so the outermost ones stay inside this angle.
        /// </summary>
        [SerializeField] private float _halfAngle = 80f;
        [SerializeField] private float _angleSpread = 2f;
        [SerializeField] private float _minRange;
        [SerializeField] private float _maxRange;
        [SerializeField] private float _minScale;
        [SerializeField] private float _maxScale;
        [SerializeField] private float _fallDistance;
        [SerializeField] private float _minLifeTime;
        [SerializeField] private float _maxLifeTime;
        [SerializeField] private Vector3 _offset;

        private SpriteRenderer[] _sprites;
        private Vector3[] _direction;
        private float[] _range;
        private float[] _scale;
        private float[] _lifeTime;
        private float[] _time;
        private Coroutine _coroutine;
        /// <summary>
        /// Set by a pool through Init; stays null when the effect is used without one, and Execute
        /// then deactivates the object instead.
        /// </summary>
        private IStorable _storable;
        
        public void Init(IStorable storable) {
            _storable = storable;
        }
        
        public void Deinit() {
        }
        
        public void Play(Vector3 position, Color color) {
            // Cuts off a burst still in flight so the leaves are restarted rather than driven by
            // two coroutines.
            if(_coroutine != null) {
                StopCoroutine(_coroutine);
            }

            transform.position = position;

            // Example: _halfAngle 80 with 4 leaves gives 40 degrees per leaf and half 1.5, so (i -
            // half) is -1.5, -0.5, 0.5, 1.5 and the leaves aim at 60, 20, -20 and -60 degrees
            // before the ±_angleSpread jitter.
            var degreesPerSprite = _halfAngle * 2f / _sprites.Length;
            var half = _sprites.Length / 2f - 0.5f;
            for(var i = 0; i < _sprites.Length; i++) {
                // Leaves stay hidden until Execute switches them on.
                _sprites[i].gameObject.SetActive(false);
                _sprites[i].sprite = _leafSprites[Random.Range(0, _leafSprites.Length)];
                _sprites[i].color = color;
                _direction[i] = Quaternion.Euler(0f, 0f, Random.Range(-_angleSpread, _angleSpread) - degreesPerSprite * (i - half)) * Vector3.up;
                _range[i] = Random.Range(_minRange, _maxRange);
                _scale[i] = Random.Range(_minScale, _maxScale);
                _lifeTime[i] = Random.Range(_minLifeTime, _maxLifeTime);
                _time[i] = 0f;
            }

            _coroutine = StartCoroutine(Execute());
        }

        /// <summary>
        /// Slot 0 reuses the serialized _leaf and the loop clones the rest, so _numberOfLeafs must
        /// be at least 1.
        /// </summary>
        private void Awake() {
            _sprites = new SpriteRenderer[_numberOfLeafs];
            _direction = new Vector3[_numberOfLeafs];
            _range = new float[_numberOfLeafs];
            _scale = new float[_numberOfLeafs];
            _lifeTime = new float[_numberOfLeafs];
            _time = new float[_numberOfLeafs];
            for(var i = 1; i < _numberOfLeafs; i++) {
                var go = Instantiate(_leaf.gameObject);
                _sprites[i] = go.GetComponent<SpriteRenderer>();
                go.transform.SetParent(transform);
                go.SetActive(false);
            }

            _sprites[0] = _leaf;
            _leaf.transform.SetParent(transform);
            _leaf.gameObject.SetActive(false);
        }
    
        private void OnDisable() {
            if(_coroutine == null) {
                return;
            }

            StopCoroutine(_coroutine);
            _coroutine = null;
        }

        private IEnumerator Execute() {
            for(var i = 0; i < _sprites.Length; i++) {
                _sprites[i].gameObject.SetActive(true);
            }

            var down = new Vector3(0f, -_fallDistance, 0f);
            int toUpdateCounter;
            do {
                toUpdateCounter = 0;
                for(var i = 0; i < _sprites.Length; i++) {
                    // A leaf gets one more update on the frame its time first passes its lifetime,
                    // with t clamped to 1, so it is drawn at its final pose before being skipped.
                    if(_time[i] > _lifeTime[i]) continue;
                    _time[i] += Time.deltaTime;
                    var t = _time[i] / _lifeTime[i];
                    if(t > 1f) t = 1f;
                
                    var tt = t - 1;
                    // Quartic ease-out: t 0.5 gives 1 - 0.0625 = 0.9375, so most of the travel
                    // happens early.
                    var easeOut = 1 - tt * tt * tt * tt;
                
                    // Both ends of the lerp move with easeOut: at t 0 the leaf sits at _offset,
                    // and at t 1 it rests at full range shifted down by _fallDistance.
                    var startPosition = _direction[i] * (_range[i] * easeOut);
                    var targetPosition = _direction[i] * _range[i] + down;
                    _sprites[i].transform.localPosition = _offset + Vector3.Lerp(startPosition, targetPosition, easeOut);
                
                    // scaleT runs from -1 to 1, so the parabola grows the leaf from 0 to its full
                    // scale at t 0.5 and back to 0.
                    var scaleT = (t - 0.5f) * 2f;
                    var scale = (1 - scaleT * scaleT) * _scale[i];
                    _sprites[i].transform.localScale = new Vector3(scale, scale, 1f);
                
                    // The angle is derived from the current path coordinates, so the leaf turns as
                    // it moves instead of using a stored spin.
                    _sprites[i].transform.localRotation = Quaternion.AngleAxis((startPosition.x + targetPosition.x + startPosition.y + targetPosition.y) * 180f, Vector3.forward);
                    
                    toUpdateCounter++;
                }

                yield return new WaitForEndOfFrame();
            } while(toUpdateCounter > 0);
            
            // Waits one more frame after the last update before releasing the effect.
            yield return new WaitForEndOfFrame();

            _coroutine = null;
            if(_storable == null) {
                gameObject.SetActive(false);
            } else {
                _storable.Store();
            }
        }
    }
}
