/*
 * Squashes and stretches an object along its direction of movement, driven by the beat manager's
 * puzzle-tile progress callback rather than by Update. When the position changes between two
 * callbacks, the move direction is stored and scaling runs until the curve brings the scale back
 * to 1. A snapshot restore resets the scale and the reference position.
 */
using Assets.Game.Scripts.GameLogic;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Effects
{
    public class ScaleByVelocity : MonoBehaviour
    {
        #region Serialized fields
        [SerializeField]
        private float _strength = 0.5f;
        #endregion

        #region Private fields

        private Vector3 _lastPosition;
        private Vector2 _direction;
        private bool _scaling;

        #endregion

        #region Monobehaviour callbacks

        private void OnDisable()
        {
            GameplayFrame instance = GameplayFrame.Instance;
            if (instance == null)
            {
                return;
            }
            instance.BeatBasedActionManager.PuzzleTilesUpdateProgress -= UpdateProgress;
            instance.SnapshotManager.Restored -= SnapshotManagerOnRestored;
        }

        private void OnEnable()
        {
            GameplayFrame instance = GameplayFrame.Instance;
            if (instance == null)
            {
                return;
            }
            instance.SnapshotManager.Restored += SnapshotManagerOnRestored;
            instance.BeatBasedActionManager.PuzzleTilesUpdateProgress += UpdateProgress;
        }

        private void Start()
        {
            transform.localScale = Vector3.one;
            _lastPosition = transform.position;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// f is read as progress from 0 to 1. With d = 1.5f - 1, inv = 1 - d^2 is 0 at f = 0, peaks
        /// at 1 when f = 2/3 and is 0.75 at f = 1. That last value is forced to 0 above 0.99 so the
        /// shape ends at rest.
        /// </summary>
        private void UpdateProgress(float f)
        {
            if (!_scaling && transform.position != _lastPosition)
            {
                _direction = (transform.position - _lastPosition).normalized;
                _scaling = true;
            }

            if (_scaling)
            {
                float d = f * 1.5f - 1;
                float inv = 1 - d * d;
                if (f > 0.99f)
                {
                    inv = 0;
                }

                float changeX = Mathf.Abs(_direction.x * inv) * _strength;
                float changeY = Mathf.Abs(_direction.y * inv) * _strength;

                // Stretches along the move axis and squashes across it by half. Moving right
                // (direction 1,0) at inv = 1 with strength 0.5 gives x = 1.5 and y = 0.75.
                float x = 1 + changeX - changeY * 0.5f;
                float y = 1 + changeY - changeX * 0.5f;
                // Once both axes are under 1.001, the scale snaps to exactly 1 and scaling stops
                // until the next move.
                if (Mathf.Abs(x) < 1.001f && Mathf.Abs(y) < 1.001f)
                {
                    x = y = 1;
                    _scaling = false;
                }
                transform.localScale = new Vector3(x, y, transform.localScale.z);
            }

            // Updated on every call, so the next move is measured from this callback's position.
            _lastPosition = transform.position;
        }

        /// <summary>
        /// Taking the current position here keeps the jump made by a restore from being read as a
        /// move.
        /// </summary>
        private void SnapshotManagerOnRestored()
        {
            transform.localScale = Vector3.one;
            _lastPosition = transform.position;
        }

        #endregion
    }
}
