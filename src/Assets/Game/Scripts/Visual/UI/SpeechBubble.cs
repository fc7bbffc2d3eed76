/*
 * Places a speech bubble over a world point and switches it on and off. Show fills the label and
 * message texts, converts the world position into the parent canvas's space, moves the bubble
 * there and activates it, while Hide only deactivates the GameObject.
 */
using Assets.Utilities.Types.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Game.Scripts.Visual.UI
{
    public class SpeechBubble : MonoBehaviour
    {
        [SerializeField] private Text _label;
        [SerializeField] private Text _text;

        private Canvas _canvas;
        private RectTransform _canvasRectTransform;
        private RectTransform _rectTransform;

        public void Show(string label, string message, Vector3 worldPosition)
        {
            // The canvas and both RectTransforms are looked up on the first Show and reused on
            // later calls.
            _canvas = _canvas ?? (_canvas = GetComponentInParent<Canvas>());
            _canvasRectTransform = _canvasRectTransform ?? (_canvasRectTransform = _canvas.GetComponent<RectTransform>());
            _rectTransform = _rectTransform ?? (_rectTransform = GetComponent<RectTransform>());
            // The canvas-space point is shifted by half the canvas sizeDelta, e.g. by (400, 300)
            // on an 800x600 canvas, before it becomes the bubble's anchored position.
            var relativeLocation =
                _canvas.WorldToCanvasPosition(worldPosition) - _canvasRectTransform.sizeDelta / 2;

            _label.text = label;
            _text.text = message;
            _rectTransform.anchoredPosition = relativeLocation;
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
