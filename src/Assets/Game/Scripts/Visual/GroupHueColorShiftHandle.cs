using System;
using UnityEngine;

namespace Assets.Game.Scripts.Visual
{
    /// <summary>
    /// Script for change any colors of group of SpriteRenderers smoothly by setting HSV colors shift.
    /// </summary>
    public class GroupHueColorShiftHandle : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer[] _targets;
        [SerializeField] private float _hShift;
        [SerializeField] private float _sShift;
        [SerializeField] private float _vShift;
        
        private Hsv[] _hsvColors;
        private Vector3 _previousShift;

        private void Awake()
        {
            _hsvColors = new Hsv[_targets.Length];

            for (int i = 0; i < _targets.Length; i++)
            {
                _hsvColors[i] = new Hsv(_targets[i].color);
            }

            _previousShift = Vector3.zero;
        }

        private void LateUpdate()
        {
            var shift = new Vector3(_hShift, _sShift, _vShift);
            
            //if there is no changes
            if (Vector3.Distance(shift, _previousShift) < 0.000001f)
            {
                //do nothing
                return;
            }

            //set shifted colors
            for (int i = 0; i < _targets.Length; i++)
            {
                var color = _hsvColors[i].Shift(_hShift, _sShift, _vShift);
                //preserve initial alpha
                color.a = _targets[i].color.a;
                _targets[i].color = color;
            }

            _previousShift = shift;
        }

        /// <summary>
        /// HSV based color container.
        /// </summary>
        private struct Hsv
        {
            private float _h;
            private float _s;
            private float _v;

            public Hsv(Color color)
            {
                Color.RGBToHSV(color, out _h, out _s, out _v);
            }

            /// <summary>
            /// Smooth apply color shift.
            /// </summary>
            /// <param name="h"> Hue</param>
            /// <param name="s"> Saturation</param>
            /// <param name="v"> Brightness</param>
            public Color Shift(float h, float s, float v)
            {
                for (h += _h; h < 0; h++)
                {
                }

                for (; h > 1; h--)
                {
                }

                s = Mathf.Clamp01(s + _s);
                v = Mathf.Clamp01(v + _v);

                return Color.HSVToRGB(h, s, v);
            }
        }
    }
}
