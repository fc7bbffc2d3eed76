/*
 * Marks a UI element that the cursor can move to and supplies its size and anchored position.
 */
using UnityEngine;

namespace Assets.Game.Scripts.Visual.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class UiCursorTarget : MonoBehaviour
    {
        [SerializeField] private Vector2 _size;

        private RectTransform _rectTransform;
        private bool _initialized;

        public Vector2 Size => _size;
        public Vector2 AnchoredPosition
        {
            get
            {
                // AnchoredPosition may be read before Awake runs, so the RectTransform is fetched
                // on demand.
                if (!_initialized) Init();
                return _rectTransform.anchoredPosition;
            }
        }

        private void Awake()
        {
            if (!_initialized) Init();
        }

        private void Init()
        {
            _rectTransform = GetComponent<RectTransform>();
            // A zero _size set in the inspector means the RectTransform's own size is used.
            if (_size == Vector2.zero) _size = _rectTransform.sizeDelta;
            _initialized = true;
        }
    }
}
