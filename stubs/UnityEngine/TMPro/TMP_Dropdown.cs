// Stand-in for TextMesh Pro's TMP_Dropdown (UnityEngine engine stand-in): options, the chosen value and the expanded
// state; the option list is not built as objects: while it is open, up and down move its highlight and submit chooses.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable, IPointerClickHandler, ISubmitHandler
    {
        #region Fields

        [SerializeField] private List<OptionData> _options = new List<OptionData>();
        [SerializeField] private int _value;
        [SerializeField] private DropdownEvent _onValueChanged = new DropdownEvent();
        private int _highlighted;

        #endregion


        #region Properties

        public List<OptionData> options
        {
            get => _options;
            set => _options = value;
        }

        public int value
        {
            get => _value;
            set
            {
                var newValue = Mathf.Clamp(value, 0, _options.Count - 1);
                if (_value == newValue)
                {
                    return;
                }

                _value = newValue;
                _onValueChanged.Invoke(newValue);
            }
        }

        public DropdownEvent onValueChanged
        {
            get => _onValueChanged;
            set => _onValueChanged = value;
        }

        public bool IsExpanded { get; private set; }

        #endregion


        #region Methods

        public void Show()
        {
            if (IsActive() && IsInteractable())
            {
                IsExpanded = true;
                _highlighted = _value;
            }
        }

        public void Hide()
        {
            IsExpanded = false;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            Show();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsExpanded)
            {
                Show();
                return;
            }

            value = _highlighted;
            Hide();
        }

        public override void OnMove(AxisEventData eventData)
        {
            if (!IsExpanded)
            {
                base.OnMove(eventData);
                return;
            }

            // Up gives a moveVector.y of 1 and lowers the index, so a highlight of 2 moves to 1,
            // kept within the options; in Unity, moves inside the open list go between its item
            // toggles instead.
            _highlighted = Mathf.Clamp(_highlighted - Mathf.RoundToInt(eventData.moveVector.y), 0, _options.Count - 1);
        }

        protected override void OnDisable()
        {
            IsExpanded = false;
            base.OnDisable();
        }

        #endregion


        #region Nested

        [Serializable]
        public class OptionData
        {
            [SerializeField] private string _text;

            public OptionData(string text)
            {
                _text = text;
            }

            public string text
            {
                get => _text;
                set => _text = value;
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        #endregion
    }
}
