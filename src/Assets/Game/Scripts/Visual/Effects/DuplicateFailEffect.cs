/*
 * Animates a pair of cherries splitting apart over _duration seconds: mirrored, they arc up and
 * out, spin half a turn in opposite directions and blink. Awake records each cherry's starting
 * local position; Play resets both cherries to it, moves and activates the object, restarts
 * Execute and plays the optional sound. When the animation ends the object either deactivates
 * itself or is handed back through the IStorable given to Init.
 */
using System.Collections;
using Assets.Game.Scripts.Audio;
using Assets.Utilities.Pool;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Effects
{
    [DisallowMultipleComponent]
    public class DuplicateFailEffect : MonoBehaviour, IPoolableGameObject
    {
        [SerializeField]
        private bool _playOnEnable;

        [SerializeField]
        private SpriteRenderer _leftCherry;
        [SerializeField]
        private SpriteRenderer _rightCherry;

        [SerializeField]
        private float _duration;

        [SerializeField]
        [Range(1, 10)]
        private float _blinkSpeed = 5f;

        [SerializeField]
        private Vector2 _distance;

        [SerializeField]
        private SoundEffect _soundEffect;

        private Vector3 _startPositionLeft;
        private Vector3 _startPositionRight;

        private Coroutine _coroutine;
        private IStorable _storable;

        public void Init(IStorable storable)
        {
            _storable = storable;
        }

        public void Deinit() { }

        public void Play(Vector3 position)
        {
            _leftCherry.color = Color.white;
            _leftCherry.transform.localPosition = _startPositionLeft;
            _leftCherry.transform.localRotation = Quaternion.identity;

            _rightCherry.color = Color.white;
            _rightCherry.transform.localPosition = _startPositionRight;
            _rightCherry.transform.localRotation = Quaternion.identity;

            transform.position = position;
            // Activating here lets Play be called on an inactive pooled object; the coroutine
            // starts only after this, since an inactive object cannot run one.
            gameObject.SetActiveSafe(true);

            if (_coroutine != null)
            {
                StopCoroutine(_coroutine);
            }

            _coroutine = StartCoroutine(Execute());

            if (_soundEffect != null)
            {
                _soundEffect.Play();
            }
        }

        private void Awake()
        {
            _startPositionLeft = _leftCherry.transform.localPosition;
            _startPositionRight = _rightCherry.transform.localPosition;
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
            var t = 0f;
            // With _duration at 0 or below the loop is skipped and the effect finishes without
            // animating.
            while(t < _duration)
            {
                t += Time.deltaTime;
                var v = t / _duration;
                if (v > 1f)
                {
                    v = 1f;
                }

                // Quadratic ease-out, 1-(v-1)^2, drives the horizontal spread and the rotation.
                var fromEnd = (v - 1f);
                fromEnd *= fromEnd;
                var easeOut = 1f - fromEnd;

                // Vertical offset rises and then drops below the start: arc is 0 at the start,
                // peaks at 1 when easeOut is 0.4 and ends at 1-1.5^2 = -1.25 times _distance.y.
                var fromPeak = (easeOut * 2.5f - 1f);
                fromPeak *= fromPeak;
                var arc = 1f - fromPeak;

                var color = Color.white;
                // Evaluated left to right, v*v % (1/_blinkSpeed) * _blinkSpeed is the position
                // within each 1/_blinkSpeed step of v squared; rounding gives alpha 1 in roughly
                // the first half of each step and 0 in the rest, and because it runs on v squared
                // the blinks quicken. With speed 5, v=0.5 gives 0.05*5 = 0.25 and alpha 1; v=0.6
                // gives 0.8 and alpha 0.
                color.a = Mathf.Round(1f - v * v % (1f/_blinkSpeed) * _blinkSpeed);

                var pos = new Vector3(_distance.x * easeOut, _distance.y * arc, 0f);
                
                _rightCherry.transform.localPosition = _startPositionRight + pos;
                _rightCherry.transform.localRotation = Quaternion.AngleAxis(easeOut * -180f, Vector3.forward);
                _rightCherry.color = color;

                // The left cherry mirrors the right one horizontally and spins the other way.
                pos.x *= -1f;

                _leftCherry.transform.localPosition = _startPositionLeft + pos;
                _leftCherry.transform.localRotation = Quaternion.AngleAxis(easeOut * 180f, Vector3.forward);
                _leftCherry.color = color;

                yield return new WaitForEndOfFrame();
            }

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
