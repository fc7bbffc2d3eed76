/*
 * Moves a highlight cursor onto a UiCursorTarget, resizes its top and bottom parts to the target's
 * Size, and can play a sound.
 */
using Assets.Game.Scripts.Audio;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class UiCursor : MonoBehaviour
    {
        [SerializeField] private RectTransform _top;
        [SerializeField] private RectTransform _bottom;
        [SerializeField] private SoundEffect _soundEffect;

        private UiCursorTarget _target;

        public void Set(UiCursorTarget target, bool playSoundEffect = true)
        {
            // Choosing the current target again does nothing, so the sound plays only when the
            // target changes.
            if (_target == target) return;

            transform.position = target.transform.position;
            _top.sizeDelta = target.Size;
            _bottom.sizeDelta = target.Size;
            _target = target;

            if (playSoundEffect) _soundEffect?.Play();
        }
    }
}
