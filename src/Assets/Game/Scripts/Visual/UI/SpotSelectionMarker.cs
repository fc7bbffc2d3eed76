/*
 * Moves a circular selection marker onto a spot and animates it. When the spot's puzzle can be
 * played, SetPosition moves the marker there, enlarges and recolors the circle, plays the move
 * sound and starts a countdown in _t. LateUpdate then uses that countdown to shrink the circle,
 * fade it back to the idle color and unwind its spin over _selectedStateDuration seconds. When the
 * puzzle cannot be played, the marker is shown enlarged, tinted with the disabled color and tilted
 * 45 degrees, and the countdown is cleared so no animation runs.
 */
using Assets.Game.Scripts.Audio;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.UI
{
    public class SpotSelectionMarker : MonoBehaviour
    {
        [SerializeField] private Color _idleColor = Color.cyan;
        [SerializeField] private float _selectedStateDuration = 0.2f;
        [SerializeField] private Color _selectedColor = Color.yellow;
        [SerializeField] private float _idleScale = 1.5f;
        [SerializeField] private float _onSelectedScale = 2f;
        [SerializeField] private Color _disabledPuzzleColor = Color.red;
        [SerializeField] private SpriteRenderer _circle;
        [SerializeField] private SpriteRenderer _circleShadow;
        [SerializeField] private SoundEffect _onMoveSoundEffect;

        private float _rotationDirection;
        private float _t;

        public void SetPosition(Vector3 value, bool puzzleCanBePlayed)
        {
            if (puzzleCanBePlayed)
            {
                // A horizontal move of more than 0.1 units sets the spin sign from x, and any
                // smaller one uses y, so moving up spins +1 and moving down spins -1.
                if (Mathf.Abs(value.x - transform.position.x) > 0.1f) _rotationDirection = value.x > transform.position.x ? 1 : -1;
                else _rotationDirection = value.y > transform.position.y ? 1 : -1;

                // The marker keeps its own depth, and only x and y follow the spot.
                value.z = transform.position.z;
                transform.position = value;
                _t = _selectedStateDuration;

                _circle.transform.localScale = new Vector3(_onSelectedScale, _onSelectedScale, 1);
                _circleShadow.transform.localScale = new Vector3(_onSelectedScale, _onSelectedScale, 1);
                _circle.color = _selectedColor;
                _onMoveSoundEffect?.Play();
            }
            else
            {
                value.z = transform.position.z;
                transform.position = value;
                _circle.color = _disabledPuzzleColor;

                _circle.transform.localScale = new Vector3(_onSelectedScale, _onSelectedScale, 1);
                _circleShadow.transform.localScale = new Vector3(_onSelectedScale, _onSelectedScale, 1);

                var quaternion = Quaternion.AngleAxis(45, Vector3.forward);

                _circle.transform.localRotation = quaternion;
                _circleShadow.transform.localRotation = quaternion;

                _t = 0f;
            }
        }

        private void LateUpdate()
        {
            if (_t <= 0f) return;

            _t -= Time.deltaTime;
            // t runs from 0 to 1 as _t counts down. With a duration of 0.2 and 0.05 s left, t is
            // 0.75, giving a scale of 1.625 between 2 and 1.5 and 22.5 degrees of spin still left.
            var t = 1 - _t / _selectedStateDuration;
            // The frame that drives _t to or past zero still runs with t clamped to 1, which
            // leaves the idle scale, the idle color and zero rotation in place.
            if (t > 1) t = 1;

            var scale = Mathf.Lerp(_onSelectedScale, _idleScale, t);
            var scale3 = new Vector3(scale, scale, 1);

            var quaternion = Quaternion.AngleAxis(_rotationDirection * (1 - t) * 90, Vector3.forward);
            
            _circle.transform.localScale = scale3;
            _circleShadow.transform.localScale = scale3;

            _circle.color = Color.Lerp(_selectedColor, _idleColor, t);

            _circle.transform.localRotation = quaternion;
            _circleShadow.transform.localRotation = quaternion;
        }
    }
}
