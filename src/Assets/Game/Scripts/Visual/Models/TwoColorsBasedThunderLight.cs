/*
 * Drives a storm scene: clouds spin slowly, and at random intervals a lightning flash brightens
 * groups of sprites and plays a sound. LateUpdate runs a two-state machine. It waits until a
 * random timestamp, then flashes for a random duration, then darkens the groups and schedules the
 * next flash. Each LightenGroup precomputes a dark and a light colour per renderer in Awake and
 * afterwards only blends between them. Stop darkens everything and halts updates until the
 * component is enabled again.
 */
using System;
using Assets.Game.Scripts.Audio;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Models
{
    [DisallowMultipleComponent]
    public class TwoColorsBasedThunderLight : MonoBehaviour
    {
        [SerializeField]
        private float _rotationSpeed = 1.0f;
        [SerializeField]
        private float _alphaBlendSpeed = 1.0f;
        [SerializeField]
        [Range(0.0f, 0.5f)]
        private float _alphaBlendDepth = 0.05f;
        [SerializeField]
        private float _minDelay = 2.0f;
        [SerializeField]
        private float _maxDelay = 5.0f;
        [SerializeField]
        private float _minDuration = 0.2f;
        [SerializeField]
        private float _maxDuration = 0.4f;
        [SerializeField]
        private float _noiseFrequency = 3.0f;

        [Header("Clouds")]
        [SerializeField]
        private SpriteRenderer[] _clouds;
        
        [Header("Light")]
        [SerializeField]
        private LightenGroup[] _groups;

        [Header("Audio")]
        [SerializeField]
        private SoundEffect _soundEffect;

        private ThunderState _state;
        private float _nextEventTimeStamp;
        private float _thunderDuration;
        private float _thunderTime;
        /// <summary>
        /// Set by Stop; it freezes LateUpdate, including cloud rotation, until OnEnable clears it.
        /// </summary>
        private bool _done;

        enum ThunderState
        {
            Waiting,
            Executing,
        }

        public void Stop()
        {
            for (int i = 0; i < _groups.Length; i++)
                _groups[i].ApplyDarkenColor();

            _done = true;
        }

        private void Awake()
        {
            // Indexing the array calls Init on the stored struct itself, so the colour arrays it
            // fills persist; a call on a local copy would leave the array element without them.
            for (int i = 0; i < _groups.Length; i++)
                _groups[i].Init();
        }

        private void OnEnable()
        {
            // Each enable restarts in the waiting state with a fresh delay between the minimum and
            // maximum.
            _nextEventTimeStamp = Time.time + UnityEngine.Random.Range(_minDelay, _maxDelay);
            _state = ThunderState.Waiting;
            _done = false;
        }

        private void LateUpdate()
        {
            if (_done)
                return;
            //Clouds
            for (int i = 0; i < _clouds.Length; i++)
            {
                var cloud = _clouds[i];
                var pos = cloud.transform.localPosition.x;
                // The seed gives each cloud a fixed angle offset from its position, and the sign
                // of x makes clouds on either side of the centre spin in opposite directions.
                var seed = (pos + cloud.transform.localPosition.y) * 45;

                cloud.transform.localRotation = Quaternion.AngleAxis(-Mathf.Sign(pos) * (seed + Time.time * _rotationSpeed), Vector3.forward);
            }

            if (_state == ThunderState.Waiting)
            {
                if (_nextEventTimeStamp <= Time.time)
                {
                    _thunderDuration = UnityEngine.Random.Range(_minDuration, _maxDuration);
                    _thunderTime = 0.0f;
                    _state = ThunderState.Executing;
                    _soundEffect?.Play();
                }
            }
            else
            {
                _thunderTime += Time.deltaTime;
                if (_thunderTime < _thunderDuration)
                {
                    var time = _thunderTime / _thunderDuration;
                    // Strength is 1 - (2t - 1)² times Perlin noise over time: zero at the start
                    // and end of the flash, peaking mid-flash with flicker; at t = 0.25 the
                    // envelope is 0.75.
                    var thunderStrength = (time * 2.0f - 1.0f);
                    thunderStrength = (1.0f - thunderStrength * thunderStrength) * Mathf.PerlinNoise(_noiseFrequency * Time.time, 0.0f);

                    for (int i = 0; i < _groups.Length; i++)
                        _groups[i].Lerp(thunderStrength);
                }
                else
                {
                    // When the flash ends, the groups return to their dark colours and the next
                    // flash is scheduled.
                    for (int i = 0; i < _groups.Length; i++)
                        _groups[i].ApplyDarkenColor();

                    _nextEventTimeStamp = Time.time + UnityEngine.Random.Range(_minDelay, _maxDelay);
                    _state = ThunderState.Waiting;
                }
            }
        }

        [Serializable]
        private struct LightenGroup
        {
            [SerializeField]
            private string _name;
            [SerializeField]
            private SpriteRenderer[] _renderer;
            [SerializeField]
            private Color _darkenColor;
            [SerializeField]
            [Range(0.0f, 1.0f)]
            private float _darkenColorStrength;
            [SerializeField]
            private Color _lightenColor;
            [SerializeField]
            [Range(0.0f, 1.0f)]
            private float _lightenColorStrength;
            [SerializeField]
            private bool _keepAlpha;

            /// <summary>
            /// Per-renderer colours computed by Init; ApplyDarkenColor and Lerp index these, so
            /// Init must run first.
            /// </summary>
            private Color[] _darkenColors;
            private Color[] _lightenColors;

            public void Init()
            {
                _darkenColors = new Color[_renderer.Length];
                _lightenColors = new Color[_renderer.Length];

                for (int i = 0; i < _renderer.Length; i++)
                {
                    // Blends the renderer's current colour toward the group tint by the strength,
                    // e.g. strength 0.5 gives the midpoint; because it reads current colours, it
                    // expects the renderers to still hold their starting colours.
                    _darkenColors[i] = Color.Lerp(_renderer[i].color, _darkenColor, _darkenColorStrength);
                    _lightenColors[i] = Color.Lerp(_renderer[i].color, _lightenColor, _lightenColorStrength);
                }

                ApplyDarkenColor();
            }

            public void ApplyDarkenColor()
            {
                // With _keepAlpha only RGB is replaced and each renderer keeps its current alpha.
                if (_keepAlpha)
                {
                    for (int i = 0; i < _renderer.Length; i++)
                    {
                        var color = _darkenColors[i];
                        color.a = _renderer[i].color.a;
                        _renderer[i].color = color;
                    }
                }
                else
                {
                    for (int i = 0; i < _renderer.Length; i++)
                        _renderer[i].color = _darkenColors[i];
                }
            }

            /// <summary>
            /// Blends each renderer from its dark to its light colour; f = 0 gives the dark colour
            /// and f = 1 the light one.
            /// </summary>
            public void Lerp(float f)
            {
                if (_keepAlpha)
                {
                    for (int i = 0; i < _renderer.Length; i++)
                    {
                        var color = Color.Lerp(_darkenColors[i], _lightenColors[i], f);
                        color.a = _renderer[i].color.a;
                        _renderer[i].color = color;
                    }
                }
                else
                {
                    for (int i = 0; i < _renderer.Length; i++)
                        _renderer[i].color = Color.Lerp(_darkenColors[i], _lightenColors[i], f);
                }

            }
        }
    }
}
