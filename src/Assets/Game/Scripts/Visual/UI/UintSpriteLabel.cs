/*
 * Draws the value's decimal digits with digit sprites, one renderer per digit, centred on this
 * transform. Renderers are created as needed and kept, and the extra ones are hidden. Setting the
 * same value again after the first draw does nothing. Awake draws once if nothing has been drawn
 * yet.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.UI
{
    /// <summary>
    /// Draws an unsigned number with digit sprites, centered on this transform.
    /// </summary>
    public class UintSpriteLabel : MonoBehaviour
    {
        [SerializeField] private SpriteDigitsCollection _digits;
        [SerializeField] private float _spacing = 0.25f;
        [SerializeField] private int _sortingOrder;
        [SerializeField] private List<SpriteRenderer> _renderers = new List<SpriteRenderer>();

        private uint _value;
        private bool _drawn;

        public uint Value
        {
            get => _value;
            set
            {
                if (_drawn && _value == value)
                {
                    return;
                }

                _value = value;
                Draw();
            }
        }

        private void Awake()
        {
            if (!_drawn)
            {
                Draw();
            }
        }

        private void Draw()
        {
            var text = _value.ToString();
            // Only adds renderers and never removes them, so a shorter value reuses the pool and
            // hides the rest.
            for (int i = _renderers.Count; i < text.Length; i++)
            {
                var digit = new GameObject("Digit" + i).AddComponent<SpriteRenderer>();
                digit.transform.SetParent(transform, false);
                digit.sortingOrder = _sortingOrder;
                _renderers.Add(digit);
            }

            // Centres the row. With 3 digits and spacing 0.25 the digits sit at -0.25, 0 and 0.25.
            var x = -(text.Length - 1) * _spacing / 2f;
            for (int i = 0; i < _renderers.Count; i++)
            {
                var visible = i < text.Length;
                _renderers[i].gameObject.SetActive(visible);
                if (visible)
                {
                    // A character minus '0' is the digit's index in the collection, so '7' gives
                    // 7.
                    _renderers[i].sprite = _digits[text[i] - '0'];
                    _renderers[i].transform.localPosition = new Vector3(x + i * _spacing, 0f, 0f);
                }
            }

            _drawn = true;
        }
    }
}
