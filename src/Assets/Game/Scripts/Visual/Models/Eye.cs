/*
 * Moves an eye's optional pupil and eyelid transforms from the rest pose they have on first use.
 * Callers set the eyelid state and the look direction directly. Each frame, auto blink shuts the
 * lid briefly at a fixed rate. Procedural behaviour drifts the gaze toward a random target, which
 * is picked again at random intervals.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Game.Scripts.Visual.Models
{
    /// <summary>
    /// An eye with a pupil and an eyelid: set by key frames, blinking by itself or looking around by itself.
    /// </summary>
    public class Eye : MonoBehaviour
    {
        [Serializable]
        public struct EyeSetup
        {
            public bool ProceduralBehaviour;
            public bool AutoBlink;
            public float BlinkRate;
        }

        [Serializable]
        public struct EyePosture
        {
            /// <summary>0: open, 1: closed.</summary>
            public float EyelidState;
            public Vector2 LookAtPosition;

            public static EyePosture Default => new EyePosture();
        }

        /// <summary>
        /// Blinks per second used when BlinkRate is zero or negative, which gives one blink every
        /// four seconds.
        /// </summary>
        private const float DefaultBlinkRate = 0.25f;

        [SerializeField] private Transform _pupil;
        [SerializeField] private Transform _eyelid;
        [SerializeField] private float _maxLookDistance = 0.05f;
        [SerializeField] private float _blinkDuration = 0.15f;
        [SerializeField] private Vector2 _lookAroundInterval = new Vector2(1f, 3f);

        private Vector3 _pupilPosition;
        private Vector3 _eyelidScale;
        private bool _initialized;
        private float _eyelidState;
        private float _blinkTime;
        private float _lookAroundTime;
        private Vector2 _lookAt;
        private Vector2 _lookAroundTarget;

        public bool ProceduralBehaviour { get; set; }
        public bool AutoBlink { get; set; }
        public float BlinkRate { get; set; }

        public void SetEyelidState(float state)
        {
            _eyelidState = Mathf.Clamp01(state);
            ApplyEyelid(_eyelidState);
        }

        public void LookAt(Vector2 position)
        {
            // Clamps the look vector to the unit disc so the pupil never passes the max distance.
            // For example, (2, 0) becomes (1, 0).
            _lookAt = position.magnitude > 1f ? position.normalized : position;
            Init();
            if (_pupil != null)
            {
                _pupil.localPosition = _pupilPosition + (Vector3)(_lookAt * _maxLookDistance);
            }
        }

        private void Init()
        {
            if (_initialized)
            {
                return;
            }

            _pupilPosition = _pupil != null ? _pupil.localPosition : Vector3.zero;
            _eyelidScale = _eyelid != null ? _eyelid.localScale : Vector3.one;
            _initialized = true;
        }

        private void ApplyEyelid(float state)
        {
            Init();
            if (_eyelid != null)
            {
                // Only y scales. State 0 flattens the lid, which opens the eye, and state 1 gives
                // it full rest height, which closes it.
                _eyelid.localScale = new Vector3(_eyelidScale.x, _eyelidScale.y * state, _eyelidScale.z);
            }
        }

        private void Update()
        {
            if (AutoBlink)
            {
                // With the default rate the period is 1 / 0.25 = 4 s. The lid is forced shut for
                // the first blink duration of each period, then it returns to the set eyelid
                // state.
                var interval = 1f / (BlinkRate > 0f ? BlinkRate : DefaultBlinkRate);
                _blinkTime = (_blinkTime + Time.deltaTime) % interval;
                ApplyEyelid(_blinkTime < _blinkDuration ? 1f : _eyelidState);
            }

            if (!ProceduralBehaviour)
            {
                return;
            }

            _lookAroundTime -= Time.deltaTime;
            if (_lookAroundTime <= 0f)
            {
                _lookAroundTime = Random.Range(_lookAroundInterval.x, _lookAroundInterval.y);
                _lookAroundTarget = new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f));
            }

            // Each frame covers a fraction of the remaining way (5 × frame time, about 0.08 at 60
            // fps), so the gaze eases toward the target. A target outside the unit disc is clamped
            // by LookAt.
            LookAt(Vector2.Lerp(_lookAt, _lookAroundTarget, Time.deltaTime * 5f));
        }
    }
}
