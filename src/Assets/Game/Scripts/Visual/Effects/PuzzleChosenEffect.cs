/*
 * Shows a short burst of stars spread evenly around a point, each with a shadow, that push
 * outward, grow, spin and change between two colors, then shrink and end. Awake builds matching
 * star and shadow arrays from two templates. Play hides all the stars and shadows, moves the
 * object to the given position and restarts Execute, which runs the timed animation. When the
 * animation is done, the object is handed to the IStorable given to Init, or deactivated if there
 * is none.
 */
using Assets.Game.Scripts.Audio;
using Assets.Utilities.Pool;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Effects
{
    [DisallowMultipleComponent]
    public class PuzzleChosenEffect : MonoBehaviour
    {
        [SerializeField] private bool _playOnEnable;
        [SerializeField] SpriteRenderer _star;
        [SerializeField] SpriteRenderer _starShadow;
        /// <summary>
        /// In the inspector these minimums keep at least three stars and a duration above zero,
        /// which Execute divides by.
        /// </summary>
        [SerializeField, Min(3)] int _numberOfStars;
        [SerializeField, Min(0.1f)] float _duration;
        [SerializeField] float _movementDistance;
        [SerializeField] float _starScale;
        [SerializeField] float _angleRotationSpeed;
        [SerializeField] Color _color0;
        [SerializeField] Color _color1;
        [SerializeField] private Color _shadowColor;
        [SerializeField] float _colorSwitchSpeed;
        [SerializeField, Min(0)] float _disappearDelay;
        [SerializeField, Min(0)] float _disappearScale;
        [SerializeField] private SoundEffect _onChosenSoundEffect;

        private SpriteRenderer[] _stars;
        private SpriteRenderer[] _starShadows;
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
            // Restarting stops any run in progress, so only one coroutine moves the stars.
            if(_coroutine != null)
            {
                StopCoroutine(_coroutine);
            }

            transform.position = position;
            for (int i = 0; i < _stars.Length; i++)
            {
                _stars[i].gameObject.SetActive(false);
            }
            for (int i = 0; i < _starShadows.Length; i++)
            {
                _starShadows[i].gameObject.SetActive(false);
            }

            _coroutine = StartCoroutine(Execute());
            _onChosenSoundEffect?.Play();
        }

        private void Awake()
        {
            _stars = new SpriteRenderer[_numberOfStars];
            _starShadows = new SpriteRenderer[_numberOfStars];

            // Clones start at index 1, because slot 0 of each array is the template object itself,
            // set after the loop.
            for (int i = 1; i < _numberOfStars; i++)
            {
                var clone = Object.Instantiate(_star.gameObject);
                _stars[i] = clone.GetComponent<SpriteRenderer>();
                clone.transform.SetParent(transform);
                clone.SetActive(false);

                clone = Object.Instantiate(_starShadow.gameObject);
                _starShadows[i] = clone.GetComponent<SpriteRenderer>();
                clone.transform.SetParent(transform);
                clone.SetActive(false);
            }

            _stars[0] = _star;
            _star.transform.SetParent(transform);
            _star.gameObject.SetActive(false);

            _starShadows[0] = _starShadow;
            _starShadow.transform.SetParent(transform);
            _starShadow.gameObject.SetActive(false);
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
            for (int i = 0; i < _stars.Length; i++)
            {
                _stars[i].gameObject.SetActive(true);
            }
            for (int i = 0; i < _starShadows.Length; i++)
            {
                _starShadows[i].gameObject.SetActive(true);
            }

            // Rotation step of one n-th of a circle, applied between stars to space them evenly;
            // with 5 stars each one sits 72 degrees from the last.
            var moveAngle = Quaternion.AngleAxis(360f / _stars.Length, Vector3.forward);

            float t = 0f;
            float angle = 0f;
            while (t < _duration)
            {
                t += Time.deltaTime;

                var normalizedT = t / _duration;
                if(normalizedT > 1f)
                {
                    normalizedT = 1f;
                }

                // growth runs from 0.5 to 1 over the duration, so stars start at half _starScale.
                // Distance follows 1 - (growth - 1)^2, starting at 75% of _movementDistance and
                // easing to 100%.
                var growth = normalizedT * 0.5f + 0.5f;
                float distance = _movementDistance * (1f - (growth - 1f) * (growth - 1f));
                float scale = _starScale * growth;
                // The spin builds up over time and is shared by all stars and shadows.
                angle += _angleRotationSpeed * Time.deltaTime;

                var localPosition = new Vector3(0, distance);
                var localScale = new Vector3(scale, scale, 1);
                var rotation = Quaternion.AngleAxis(angle, Vector3.forward);
                // Time.time modulo 1 makes a sawtooth, so the color slides from _color0 to _color1
                // and then snaps back, once every 1/_colorSwitchSpeed seconds.
                var color = Color.Lerp(_color0, _color1, Time.time * _colorSwitchSpeed % 1f);
                // Shadows take the midpoint between the current star color and _shadowColor.
                var shadowColor = Color.Lerp(color, _shadowColor, 0.5f);
                for (int i = 0; i < _stars.Length; i++)
                {
                    _stars[i].color = color;
                    _stars[i].transform.localPosition = localPosition;
                    _stars[i].transform.localScale= localScale;
                    _stars[i].transform.localRotation = rotation;

                    _starShadows[i].color = shadowColor;
                    // The shadow is placed in world space a little below and behind its star,
                    // using the star's position after its local transform has been set this frame.
                    _starShadows[i].transform.position = _stars[i].transform.position + new Vector3(0f, -0.05f, 0.1f);
                    _starShadows[i].transform.localScale = localScale;
                    _starShadows[i].transform.localRotation = rotation;

                    // Rotates the base position for the next star, so star i sits at i times the
                    // step angle.
                    localPosition = moveAngle * localPosition;
                }

                yield return new WaitForEndOfFrame();
            }

            if(_disappearDelay > 0)
            {
                yield return new WaitForSeconds(_disappearDelay);
            }

            // The final shrink by _disappearScale is shown for one frame before the effect ends.
            for (int i = 0; i < _stars.Length; i++)
            {
                _stars[i].transform.localScale *= _disappearScale;
            }
            for (int i = 0; i < _starShadows.Length; i++)
            {
                _starShadows[i].transform.localScale *= _disappearScale;
            }
            yield return new WaitForEndOfFrame();

            _coroutine = null;
            if (_storable == null)
            {
                gameObject.SetActive(false);
            }
            else
            {
                _storable.Store();
            }
        }
    }
}
