/*
 * Plays an idle squash-and-stretch on the object's scale while it stays still. It detects movement
 * by comparing the position with the previous frame's and resets the scale to one when movement
 * begins.
 */
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Models
{
    public class SquashAndStretchIdle : MonoBehaviour
    {
        [SerializeField]
        private float _speed;
        [SerializeField]
        private Vector2 _strength;

        /// <summary>
        /// Starts at zero, so an object not at the origin counts as moving on its first frame.
        /// </summary>
        private Vector3 _lastHeroPosition;
        private bool _isMoving;

        private void Update()
        {
            bool wasMoving = _isMoving;

            ObserveMovement();

            if (!_isMoving)
            {
                // Oscillates between -1 and 1 with a period of 2/_speed seconds. For example,
                // _speed 1 gives one full cycle every two seconds.
                float cos = Mathf.Cos(Mathf.PI * _speed * Time.time);
                // X and Y move in opposite directions. With _strength (0.1, 0.1) and cos 1, the
                // scale is (1.1, 0.9).
                transform.localScale = new Vector2(1 + cos * _strength.x, 1 - cos * _strength.y);
                return;
            }

            // Resets only on the frame movement starts and leaves the scale untouched on later
            // moving frames.
            if (wasMoving != _isMoving)
            {
                transform.localScale = Vector3.one;
            }
        }

        private void ObserveMovement()
        {
            if (_lastHeroPosition != transform.position)
            {
                if (!_isMoving)
                {
                    _isMoving = true;
                }
            }
            else if (_isMoving)
            {
                _isMoving = false;
            }

            _lastHeroPosition = transform.position;
        }
    }
}
