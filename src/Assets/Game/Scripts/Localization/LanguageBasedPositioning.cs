/*
 * Moves the attached object to a position chosen by the current LocalizedSpriteTable language, or
 * to a default position when no entry matches that language. OnEnable applies the position right
 * away and then subscribes to LanguageChanged. OnDisable unsubscribes, so a disabled object is not
 * moved when the language changes.
 */
using System;
using UnityEngine;

namespace Assets.Game.Scripts.Localization
{
    public class LanguageBasedPositioning : MonoBehaviour
    {
        [Serializable]
        private struct Positioning
        {
            public string Language;
            public Vector3 Position;
        }

        [SerializeField] private Vector3 _defaultPosition;
        [SerializeField] private Positioning[] _positionings;

        private RectTransform _rectTransform;

        void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
        }

        private void OnDisable()
        {
            LocalizedSpriteTable.LanguageChanged -= UpdatePosition;
        }

        private void OnEnable()
        {
            UpdatePosition();
            LocalizedSpriteTable.LanguageChanged += UpdatePosition;
        }

        private void UpdatePosition()
        {
            var language = LocalizedSpriteTable.Language;
            for (var i = 0; i < _positionings.Length; i++)
            {
                // The first entry whose Language equals the current one wins, and any later
                // duplicates are ignored.
                if (_positionings[i].Language != language)
                    continue;
                SetPosition(_positionings[i].Position);
                return;
            }

            SetPosition(_defaultPosition);
        }

        private void SetPosition(Vector3 position)
        {
            // Objects with a RectTransform set anchoredPosition, which keeps only x and y. Other
            // objects set localPosition.
            if (_rectTransform != null)
                _rectTransform.anchoredPosition = position;
            else
                transform.localPosition = position;
        }
    }
}
