// Stand-in for Unity's Image (UnityEngine engine stand-in): sprite, fill and native size; draws nothing.
namespace UnityEngine.UI
{
    public class Image : Graphic
    {
        [SerializeField] private Sprite _sprite;
        [SerializeField] private float _fillAmount = 1f;

        public Sprite sprite
        {
            get => _sprite;
            set => _sprite = value;
        }

        public float fillAmount
        {
            get => _fillAmount;
            set => _fillAmount = Mathf.Clamp01(value);
        }

        /// <summary>Sizes the RectTransform to the sprite's pixel size (a canvas of 100 reference pixels per unit).</summary>
        public void SetNativeSize()
        {
            if (_sprite != null && transform is RectTransform rectTransform)
            {
                var rect = _sprite.rect;
                rectTransform.sizeDelta = new Vector2(rect.width, rect.height);
            }
        }
    }
}
