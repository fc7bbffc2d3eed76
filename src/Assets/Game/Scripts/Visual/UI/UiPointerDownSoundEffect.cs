/*
 * Plays the assigned sound whenever the pointer is pressed on this UI element, and does nothing
 * when the field is null.
 */
using Assets.Game.Scripts.Audio;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Game.Scripts.Visual.UI
{
    public class UiPointerDownSoundEffect : MonoBehaviour, IPointerDownHandler
    {
        [SerializeField] private SoundEffect _soundEffect;
        
        public void OnPointerDown(PointerEventData eventData)
        {
            _soundEffect?.Play();
        }
    }
}
