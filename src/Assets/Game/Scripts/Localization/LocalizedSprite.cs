/*
 * Shows the sprite that LocalizedSpriteTable returns for a key. The sprite goes on this
 * GameObject's Image, or on its SpriteRenderer when there is no Image. It is swapped again
 * whenever the language changes while the component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Game.Scripts.Localization
{
    /// <summary>
    /// Update attached sprite based on key.
    /// </summary>
    public class LocalizedSprite : MonoBehaviour
    {
        [SerializeField] private string _key;

        /// <summary>
        /// Records both which component receives the sprite and whether OnEnable subscribed to
        /// LanguageChanged; None means no subscription exists.
        /// </summary>
        private TargetType _targetType;
        private Image _image;
        private SpriteRenderer _spriteRenderer;

        /// <summary>
        /// Clean references.
        /// </summary>
        private void OnDisable()
        {
            // OnEnable leaves None when the key is empty, no sprite is found or no target
            // component exists, and then there is nothing to unsubscribe.
            if (_targetType == TargetType.None)
            {
                return;
            }

            LocalizedSpriteTable.LanguageChanged -= OnLanguageChanged;

            _image = null;
            _spriteRenderer = null;
            _targetType = TargetType.None;
        }

        /// <summary>
        /// Update sprite based on the key.
        /// </summary>
        private void OnEnable()
        {
            if (string.IsNullOrEmpty(_key))
            {
                return;
            }

            Sprite sprite = LocalizedSpriteTable.Get(_key);

            if (sprite == null)
            {
                return;
            }

            _image = GetComponent<Image>();

            // An Image takes priority; the SpriteRenderer is looked for only when no Image is
            // present.
            if (_image != null)
            {
                _image.sprite = sprite;
                // Resizes the Image's rect to the sprite's native pixel size, here and again on
                // every language change.
                _image.SetNativeSize();
                LocalizedSpriteTable.LanguageChanged += OnLanguageChanged;
                _targetType = TargetType.Image;
                return;
            }

            _spriteRenderer = GetComponent<SpriteRenderer>();

            if (_spriteRenderer == null)
            {
                return;
            }

            _spriteRenderer.sprite = sprite;
            LocalizedSpriteTable.LanguageChanged += OnLanguageChanged;
            _targetType = TargetType.SpriteRenderer;
        }

        /// <summary>
        /// Re-select sprite when the language has changed.
        /// </summary>
        private void OnLanguageChanged()
        {
            Sprite sprite = LocalizedSpriteTable.Get(_key);

            // When the new language has no sprite for the key, the previous sprite stays shown.
            if (sprite == null)
            {
                return;
            }

            switch (_targetType)
            {
                case TargetType.Image:
                    _image.sprite = sprite;
                    _image.SetNativeSize();
                    break;
                case TargetType.SpriteRenderer:
                    _spriteRenderer.sprite = sprite;
                    break;
            }
        }

        private enum TargetType
        {
            None,
            Image,
            SpriteRenderer
        }
    }
}
