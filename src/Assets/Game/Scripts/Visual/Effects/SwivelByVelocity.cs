/*
 * Tilts the object briefly toward its direction of travel, driven by progress callbacks from
 * BeatBasedActionManager. When a callback sees the position changed, it picks a tilt axis. Once
 * progress passes 0.99, the object snaps to _maxAngle, and LateUpdate then plays the curve over
 * _duration before returning it to identity. BeforeStart resets everything.
 */
using Assets.Game.Scripts.GameLogic;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Effects
{
    public class SwivelByVelocity: MonoBehaviour
    {
        [SerializeField]
        private float _maxAngle = 10f;
        [SerializeField]
        private float _duration = 1f;
        [SerializeField]
        private AnimationCurve _curve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        private Vector3 _lastPosition;
        private Vector3 _axis;
        /// <summary>
        /// Done waits for movement, InitRotation waits for progress to pass 0.99, and Rotating
        /// hands control to LateUpdate while progress callbacks are ignored.
        /// </summary>
        private State _state;
        private float _time;

        private enum State
        {
            Done = 0,
            InitRotation,
            Rotating
        }

        private void OnDisable()
        {
            GameplayFrame.Instance.BeatBasedActionManager.BeforeStart -= OnBeforeStart;
            GameplayFrame.Instance.BeatBasedActionManager.PuzzleTilesUpdateProgress -= OnUpdateProgress;
        }

        private void OnEnable()
        {
            GameplayFrame.Instance.BeatBasedActionManager.PuzzleTilesUpdateProgress += OnUpdateProgress;
            GameplayFrame.Instance.BeatBasedActionManager.BeforeStart += OnBeforeStart;
        }

        private void Start()
        {
            transform.rotation = Quaternion.identity;
            _lastPosition = transform.position;
        }

        /// <summary>
        /// Clears rotation, timer, axis and state, and re-anchors _lastPosition so a restart does
        /// not read as movement.
        /// </summary>
        private void OnBeforeStart()
        {
            transform.rotation = Quaternion.identity;
            _lastPosition = transform.position;
            _time = 0;
            _axis = Vector3.zero;
            _state = State.Done;
        }

        private void OnUpdateProgress(float f)
        {
            if (_state == State.Rotating)
            {
                return;
            }

            if (_state == State.InitRotation)
            {
                if (f > 0.99f)
                {
                    transform.rotation = Quaternion.AngleAxis(_maxAngle, _axis);
                    _state = State.Rotating;
                }

                return;
            }

            // Only the Done state reaches this comparison, and only it refreshes _lastPosition
            // below. Movement during a pending or running swivel is therefore picked up on the
            // first callback after it ends.
            if (transform.position != _lastPosition)
            {
                Vector2 movementDirection = transform.position - _lastPosition;
                // Horizontal movement takes priority: moving right tilts about Vector3.down, left
                // about up. Only when x is exactly zero does y choose right (up) or left (down).
                if (Mathf.Abs(movementDirection.x) > 0f)
                {
                    _axis = movementDirection.x > 0f ? Vector3.down : Vector3.up;
                }
                else
                {
                    _axis = movementDirection.y > 0f ? Vector3.right : Vector3.left;
                }

                _state = State.InitRotation;
            }

            _lastPosition = transform.position;
        }

        private void LateUpdate()
        {
            if (_state == State.Rotating)
            {
                _time += Time.deltaTime;
                // The angle is the curve value times _maxAngle; with the default ease curve and
                // _duration 1, half a second gives 0.5 × 10 = 5 degrees. From normalized time 1
                // on, it snaps back to identity.
                float normalizedTime = _time / _duration;
                if (normalizedTime >= 1)
                {
                    transform.rotation = Quaternion.identity;
                    _state = State.Done;
                    return;
                }

                transform.rotation = Quaternion.AngleAxis(_curve.Evaluate(normalizedTime) * _maxAngle, _axis);
            }
        }
    }
}
