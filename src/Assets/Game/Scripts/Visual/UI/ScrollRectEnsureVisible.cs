/*
 * Scrolls a ScrollRect's content so that the EventSystem's currently selected object stays in
 * view. Pointer enter and exit set a hover flag that pauses the adjustment while the mouse is over
 * this object. LateUpdate repositions the content once per newly selected child and remembers that
 * child, so the user can scroll away from it without being snapped back every frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Game.Scripts.Visual.UI
{
    /// <summary>
    /// Ensure content within scrollrect will be visible
    /// </summary>
    [RequireComponent(typeof(ScrollRect))]
    public class ScrollRectEnsureVisible : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private RectTransform _scrollRectTransform;
        private RectTransform _contentPanel;
        private GameObject _lastSelected;

        private bool _mouseHover = false;     

        /// <summary>
        /// implement ipointer
        /// </summary>
        /// <param name="eventData">event</param>
        public void OnPointerEnter(PointerEventData eventData)
        {
            _mouseHover = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _mouseHover = false;
        }

        /// <summary>
        /// init
        /// </summary>
        private void Start()
        {
            _scrollRectTransform = GetComponent<RectTransform>();
            // Only falls back to the ScrollRect's content when no panel is already set.
            if(_contentPanel == null)
            {
                _contentPanel = GetComponent<ScrollRect>().content;
            }
        }

        /// <summary>
        /// check current button and move if necessary
        /// </summary>
        private void LateUpdate()
        {
            if(_mouseHover)
            {
                return;
            }
            GameObject selected = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
            // Only direct children of the content panel are tracked, and a selection already
            // handled is skipped.
            if( selected == null ||
                selected.transform.parent != _contentPanel.transform ||
                selected == _lastSelected)
            {
                return;
            }

            RectTransform selectedRect = (RectTransform)selected.transform;

            Vector2 pos;
            // Worked example: viewport height 400, item height 50 and item local y -300 give v =
            // -175, and pos.y = -175 - (-300 + 25) = 100.
            float v = -_scrollRectTransform.sizeDelta.y / 2f + selectedRect.rect.height / 2f;

            pos.x = _contentPanel.anchoredPosition.x;
            pos.y = v - (selectedRect.localPosition.y + selectedRect.rect.height / 2f);
            // The upper bound is content height minus viewport height, for example 1000 - 400 =
            // 600, so 100 is kept. Max(0, …) pins the content at 0 when it is shorter than the
            // viewport.
            pos.y = Mathf.Clamp(pos.y, 0f, Mathf.Max(0f, _contentPanel.sizeDelta.y - _scrollRectTransform.sizeDelta.y));
            _contentPanel.anchoredPosition = pos;
            _lastSelected = selected;
        }
    }
}
