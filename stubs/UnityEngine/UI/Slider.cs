// Stand-in for Unity's Slider (UnityEngine engine stand-in): a clamped value that reports its changes; left and right
// move it by a step, as Unity's horizontal slider does.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [SerializeField] private float _minValue = 0f;
        [SerializeField] private float _maxValue = 1f;
        [SerializeField] private float _value;
        [SerializeField] private SliderEvent _onValueChanged = new SliderEvent();

        public float value
        {
            get => _value;
            set => Set(value);
        }

        public SliderEvent onValueChanged
        {
            get => _onValueChanged;
            set => _onValueChanged = value;
        }

        public override void OnMove(AxisEventData eventData)
        {
            if (eventData.moveVector.x == 0f || !IsActive() || !IsInteractable())
            {
                base.OnMove(eventData);
                return;
            }

            // Unity steps the value only when no Selectable lies that way, and steps by 1 on
            // whole-number sliders. Here any horizontal input moves it by a tenth of the range.
            Set(value + Mathf.Sign(eventData.moveVector.x) * (_maxValue - _minValue) * 0.1f);
        }

        private void Set(float input)
        {
            var newValue = Mathf.Clamp(input, _minValue, _maxValue);
            if (_value == newValue)
            {
                return;
            }

            _value = newValue;
            _onValueChanged.Invoke(newValue);
        }

        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }
    }
}
