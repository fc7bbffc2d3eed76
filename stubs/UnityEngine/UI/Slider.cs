// Stand-in for Unity's Slider (UnityEngine engine stand-in): a clamped value that reports its changes; left and right
// move it by a step, as Unity's horizontal slider does.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [SerializeField] private float _minValue;
        [SerializeField] private float _maxValue = 1f;
        [SerializeField] private bool _wholeNumbers;
        [SerializeField] private float _value;
        [SerializeField] private SliderEvent _onValueChanged = new SliderEvent();

        public float minValue
        {
            get => _minValue;
            set
            {
                _minValue = value;
                Set(_value);
            }
        }

        public float maxValue
        {
            get => _maxValue;
            set
            {
                _maxValue = value;
                Set(_value);
            }
        }

        public bool wholeNumbers
        {
            get => _wholeNumbers;
            set
            {
                _wholeNumbers = value;
                Set(_value);
            }
        }

        public float value
        {
            get => _wholeNumbers ? Mathf.Round(_value) : _value;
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

            Set(value + Mathf.Sign(eventData.moveVector.x) * (_wholeNumbers ? 1f : (_maxValue - _minValue) * 0.1f));
        }

        private void Set(float input)
        {
            var newValue = Mathf.Clamp(input, _minValue, _maxValue);
            if (_wholeNumbers)
            {
                newValue = Mathf.Round(newValue);
            }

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
