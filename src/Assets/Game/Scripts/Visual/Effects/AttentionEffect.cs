/*
 * Plays a looping ripple of expanding, fading rings. The rings are staggered evenly over one
 * cycle. Each ring's timer starts at zero or below, and a ring is switched on only once its timer
 * goes positive. From then on each ring grows from the start scale to the end scale while its
 * alpha drops from 1 to 0, and it wraps around every _ringScaleDuration seconds.
 */
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Effects
{
    [DisallowMultipleComponent]
    public class AttentionEffect : MonoBehaviour
    {
        [Header("Ring")]
        [SerializeField]
        private SpriteRenderer[] _rings;
        [SerializeField]
        private float _ringStartScale;
        [SerializeField]
        private float _ringEndScale;
        [SerializeField]
        private float _ringScaleDuration;

        /// <summary>
        /// Colors are cached in Awake so only alpha is rewritten each frame and the rings keep
        /// their authored tint.
        /// </summary>
        private Color[] _colors;
        private float[] _times;

        private void Awake()
        {
            _colors = new Color[_rings.Length];
            _times = new float[_rings.Length];
            for (int i = 0; i < _rings.Length; i++)
                _colors[i] = _rings[i].color;  
        }

        private void OnEnable()
        {
            // Negative spacing delays each later ring; with 3 rings and a 1.5 s duration the
            // timers start at 0, -0.5 and -1.0.
            float timeStep = -_ringScaleDuration / _times.Length;
            for (int i = 0; i < _rings.Length; i++)
            {
                _rings[i].gameObject.SetActiveSafe(i == 0);
                _times[i] = i * timeStep;
            }
        }

        private void LateUpdate()
        {
            for (int i = 0; i < _rings.Length; i++)
            {
                _times[i] += Time.deltaTime;
                if (_times[i] > _ringScaleDuration)
                    _times[i] -= _ringScaleDuration;

                if (_rings[i].gameObject.activeSelf)
                {
                    var t = _times[i] / _ringScaleDuration;
                    _colors[i].a = 1.0f - t;
                    _rings[i].color = _colors[i];

                    var scale = Mathf.Lerp(_ringStartScale, _ringEndScale, t);
                    _rings[i].transform.localScale = new Vector3(scale, scale, 1.0f);
                }
                else if (_times[i] > 0.0f)
                {
                    // The newly shown ring is first scaled and faded on the next frame.
                    _rings[i].gameObject.SetActive(true);
                }
            }
        }
    }
}
