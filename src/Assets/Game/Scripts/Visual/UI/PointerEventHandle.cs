/*
 * Raises PointerDown with itself as the argument whenever the event system reports a press on this
 * object, so one listener can tell several handles apart.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Game.Scripts.Visual.UI
{
    public class PointerEventHandle : MonoBehaviour, IPointerDownHandler
    {
        public event Action<PointerEventHandle> PointerDown;

        public void OnPointerDown(PointerEventData eventData)
        {
            PointerDown?.Invoke(this);
        }
    }
}
