/*
 * Adds sounds to a TMP_Dropdown by polling its expanded state each frame in LateUpdate. Opening
 * the list plays the click sound and records the CustomToggle children and which one is selected.
 * While the list is open, a change of selected child plays the select sound. Closing the list
 * clears that record. Picking a value also plays the click sound through onValueChanged.
 */
using System.Collections.Generic;
using Assets.Game.Scripts.Utilities;
using Assets.Game.Scripts.Visual.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Game.Scripts.Audio
{
    /// <summary>
    /// A component for playing sound effects when a <see cref="TMP_Dropdown"/> is clicked or when a selection is made.
    /// </summary>
    [RequireComponent(typeof(TMP_Dropdown))]
    public class DropDownSoundEffectsHandler : MonoBehaviour
    {
        [SerializeField] private SoundEffect _click;
        [SerializeField] private SoundEffect _select;

        private TMP_Dropdown _dropdown;

        private List<CustomToggle> _children;
        private int _selectedChildIdx;

        private bool _isExpanded;

        private void Awake()
        {
            _dropdown = GetComponent<TMP_Dropdown>();

            if (_click != null)
            {
                _dropdown.onValueChanged.AddListener(arg0 => { _click.Play(); });
            }
            if (_select != null)
            {
                // The list exists only when a select sound is set, so every later use of _children
                // is guarded by _select != null.
                _children = new List<CustomToggle>(VideoSettings.Resolutions.Count);
            }
        }

        private void OnEnable()
        {
            _isExpanded = _dropdown.IsExpanded;
        }

        private void LateUpdate()
        {
            // Compares the current state with the state saved at the end of the previous frame, so
            // this branch runs once per opening.
            if (_dropdown.IsExpanded && !_isExpanded)
            {
                _click?.Play();
                if (_select != null)
                {
                    GetComponentsInChildren<CustomToggle>(_children);
                    _selectedChildIdx = GetSelectedChildIdx();
                }
            }
            else if (_isExpanded && !_dropdown.IsExpanded && _select != null)
            {
                _children.Clear();
                _selectedChildIdx = -1;
            }

            if (_select != null && _children.Count > 0 && _dropdown.IsExpanded)
            {
                int selectedIdx = GetSelectedChildIdx();
                // -1 means no child is selected. For example, moving from child 0 to child 2 plays
                // once and stores 2, so staying on child 2 stays silent.
                if (selectedIdx != -1 && selectedIdx != _selectedChildIdx)
                {
                    _select.Play();
                    _selectedChildIdx = selectedIdx;
                }
            }

            _isExpanded = _dropdown.IsExpanded;
        }

        // Finds out which child is currently selected
        private int GetSelectedChildIdx()
        {
            if (_children.Count == 0)
            {
                return -1;
            }
            for (int i = 0; i < _children.Count; i++)
            {
                if (_children[i].IsSelected)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
