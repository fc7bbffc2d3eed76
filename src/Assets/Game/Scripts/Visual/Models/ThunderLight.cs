/*
 * Animates a storm: it slowly turns the cloud sprites and, at random intervals, flashes every
 * child sprite towards a thunder colour with a sound. Colours are captured in Awake and timing
 * restarts on each enable. LateUpdate runs a two-state loop, waiting and then flashing, only while
 * the main camera is within range. Stop restores the original colours and halts the loop until the
 * component is enabled again.
 */
using Assets.Game.Scripts.Audio;
using Assets.Utilities.Attributes;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Models
{
    [DisallowMultipleComponent]
    public class ThunderLight : MonoBehaviour
    {
        /// <summary>
        /// Distance is measured in the XY plane only; beyond it the whole LateUpdate is skipped.
        /// </summary>
        [SerializeField, Assets.Utilities.Attributes.Min(1f)] private float _activeAtCameraDistance;
        /// <summary>
        /// Clouds that are also child renderers get the full thunder colour; other children get
        /// half of it.
        /// </summary>
        [SerializeField] private SpriteRenderer[] _clouds;

        [Header("Clouds")]
        [SerializeField] private float _rotationSpeed = 1f;
        [SerializeField] private float _alphaBlendSpeed = 1f;
        [SerializeField, Range(0f, 0.5f)] private float _alphaBlendDepth = 0.05f;

        [Header("Thunder")]
        [SerializeField] private SoundEffect _soundEffect;
        /// <summary>
        /// Delay and flash length are each drawn from Random.Range over their min and max pair.
        /// </summary>
        [SerializeField] private float _minDelay = 2f;
        [SerializeField] private float _maxDelay = 5f;
        [SerializeField] private float _minDuration = 0.2f;
        [SerializeField] private float _maxDuration = 0.4f;
        [SerializeField] private float _noiseFrequency = 3f;
        [SerializeField] private Color _thunderLightColor;

        private Camera _mainCamera;

        /// <summary>
        /// All SpriteRenderers under this object, clouds included; both colour arrays are indexed
        /// in step with it.
        /// </summary>
        private SpriteRenderer[] _renderer;
        private Color[] _defaultColors;
        private Color[] _lightenColors;

        private ThunderState _state;

        private float _nextEventTimeStamp;
        private float _thunderDuration;
        private float _thunderTime;

        /// <summary>
        /// Set by Stop; halts LateUpdate until OnEnable clears it.
        /// </summary>
        private bool _done;

        /// <summary>
        /// Restores each sprite's captured colour, cutting off any flash in progress, and freezes
        /// cloud rotation too.
        /// </summary>
        public void Stop()
        {
            if (_renderer != null && _renderer.Length > 0)
            {
                for (int i = 0; i < _renderer.Length; i++)
                {
                    _renderer[i].color = _defaultColors[i];
                }
            }

            _done = true;
        }

        private void Awake()
        {
            _renderer = GetComponentsInChildren<SpriteRenderer>();
            _defaultColors = new Color[_renderer.Length];
            _lightenColors = new Color[_renderer.Length];

            for (int i = 0; i < _renderer.Length; i++)
            {
                bool isCloud = IsCloud(_renderer[i]);

                _defaultColors[i] = _renderer[i].color;
                _lightenColors[i] = isCloud ? _thunderLightColor : Color.Lerp(_defaultColors[i], _thunderLightColor, 0.5f);
            }
        }

        private bool IsCloud(SpriteRenderer target)
        {
            for (int i = 0; i < _clouds.Length; i++)
            {
                if (_clouds[i] == target)
                {
                    return true;
                }
            }

            return false;
        }

        private void OnEnable()
        {
            _nextEventTimeStamp = Time.time + UnityEngine.Random.Range(_minDelay, _maxDelay);
            _state = ThunderState.Waiting;
            _mainCamera = Camera.main;
            _done = false;
        }

        private void LateUpdate()
        {
            if (_done)
            {
                return;
            }

            Vector3 pos = _mainCamera.transform.position - transform.position;
            pos.z = 0f;

            // Out of range nothing advances. A pending flash fires once back in range, because
            // Time.time kept running, while a flash in progress freezes at its current colours.
            if (pos.sqrMagnitude > _activeAtCameraDistance * _activeAtCameraDistance)
            {
                return;
            }

            for (int i = 0; i < _clouds.Length; i++)
            {
                SpriteRenderer cloud = _clouds[i];

                float positionX = cloud.transform.localPosition.x;
                // Position gives each cloud a phase, and Mathf.Sign counts 0 as positive, so
                // clouds with negative x turn the other way. Example: a cloud at (1, 0.5) starts
                // at -67.5 degrees and grows more negative over time.
                float offset = (positionX + cloud.transform.localPosition.y) * 45f;
                cloud.transform.localRotation = Quaternion.AngleAxis(-Mathf.Sign(positionX) * (offset + Time.time * _rotationSpeed), Vector3.forward);
            }

            switch (_state)
            {
                case ThunderState.Waiting:
                {
                    if (_nextEventTimeStamp <= Time.time)
                    {
                        _thunderDuration = UnityEngine.Random.Range(_minDuration, _maxDuration);
                        _thunderTime = 0f;
                        _state = ThunderState.Executing;

                        if (_soundEffect != null)
                        {
                            _soundEffect.Play();
                        }
                    }

                    break;
                }
                case ThunderState.Executing:
                {
                    _thunderTime += Time.deltaTime;

                    if (_thunderTime < _thunderDuration)
                    {
                        // alpha runs from -1 to 1 over the flash, so 1 - alpha² peaks at the
                        // midpoint before noise adds flicker. Example: with duration 0.3 and time
                        // 0.075, alpha is -0.5 and the envelope is 0.75.
                        float alpha = _thunderTime / _thunderDuration * 2f - 1f;
                        float thunderStrength = (1f - alpha * alpha) * Mathf.PerlinNoise(_noiseFrequency * Time.time, 0f);

                        for (int i = 0; i < _renderer.Length; i++)
                        {
                            _renderer[i].color = Color.Lerp(_defaultColors[i], _lightenColors[i], thunderStrength);
                        }
                    }
                    else
                    {
                        // The last lit frame can end above zero strength, so colours are reset
                        // explicitly before the next delay is drawn.
                        for (int i = 0; i < _renderer.Length; i++)
                        {
                            _renderer[i].color = _defaultColors[i];
                        }

                        _nextEventTimeStamp = Time.time + UnityEngine.Random.Range(_minDelay, _maxDelay);
                        _state = ThunderState.Waiting;
                    }

                    break;
                }
            }
        }

        private void OnDrawGizmos()
        {

        }

        private enum ThunderState
        {
            Waiting,
            Executing
        }
    }
}
