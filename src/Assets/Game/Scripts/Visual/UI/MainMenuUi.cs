/*
 * Runs the main menu panel. It shows and hides it, switches between the main page and the credits
 * page, and keeps the UiCursor on the EventSystem's selection. Selection changes come from button
 * clicks and slider presses wired in Awake, and from cursor-direction input checked in LateUpdate.
 * All of them go through UpdateSelection, which keeps the last selection in _selected.
 */
using System;
using Assets.Game.Scripts.GameLogic;
using Assets.Utilities.Types.Extensions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Game.Scripts.Visual.UI
{
    public class MainMenuUi : MonoBehaviour
    {
        [SerializeField] private GameObject _mainContainer;
        [SerializeField] private GameObject _backToMapButton;
        [SerializeField] private GameObject _creditsButton;
        
        [Space]
        [SerializeField] private GameObject _creditsContainer;
        [SerializeField] private GameObject _closeCreditsButton;

        [Space]
        [SerializeField] private UiCursor _uiCursor;
        
        private GameObject _selected;

        private PlayerInput _playerInput;

        /// <summary>
        /// done runs at once, since showing and hiding here are instant.
        /// </summary>
        public void Show(Action done)
        {
            gameObject.SetActiveSafe(true);
            done?.Invoke();
        }
        
        public void Hide(Action done)
        {
            gameObject.SetActiveSafe(false);
            done?.Invoke();
        }

        /// <summary>
        /// Focus moves to the button that closes the credits, and the cursor jumps there if that
        /// button has a UiCursorTarget.
        /// </summary>
        public void SwitchToCredits()
        {
            _mainContainer.SetActive(false);
            _creditsContainer.SetActive(true);
            EventSystem.current.SetSelectedGameObject(_closeCreditsButton);
            var uiCursorTarget = _closeCreditsButton?.GetComponent<UiCursorTarget>();
            if (uiCursorTarget != null)
            {
                _uiCursor?.Set(uiCursorTarget, false);
            }
        }
        
        public void SwitchToMain()
        {
            _mainContainer.SetActive(true);
            _creditsContainer.SetActive(false);
            EventSystem.current.SetSelectedGameObject(_creditsButton);
            var uiCursorTarget = _creditsButton?.GetComponent<UiCursorTarget>();
            if (uiCursorTarget != null)
            {
                _uiCursor?.Set(uiCursorTarget, false);
            }
        }
        
        private void Awake()
        {
            // The true argument includes inactive children, so buttons on the hidden credits page
            // are wired too. A button with RedirectSelection hands selection to its Target instead
            // of itself.
            var buttons = GetComponentsInChildren<Button>(true);
            for (var i = 0; i < buttons.Length; i++)
            {
                var button = buttons[i];
                button.onClick.AddListener(() =>
                {
                    var handle = button.GetComponent<RedirectSelection>();
                    UpdateSelection(handle != null ? handle.Target : button.gameObject);
                });
            }
            
            var handles = GetComponentsInChildren<PointerEventHandle>(true);
            foreach (var handle in handles)
            {
                // Pressing any PointerEventHandle under a Slider selects the slider object, not
                // the pressed handle.
                handle.PointerDown += pointerEventHandle =>
                {
                    var slider = pointerEventHandle.gameObject.GetComponentInParent<Slider>();
                    if (slider != null)
                    {
                        UpdateSelection(slider.gameObject);
                    }
                };
            }
        }

        private void OnEnable()
        {
            // The EventSystem's first-selected object wins, and the back-to-map button is selected
            // only when there is none. PlayerInput is fetched once and then kept.
            _selected = EventSystem.current.firstSelectedGameObject;
            EventSystem.current.SetSelectedGameObject(_selected ?? _backToMapButton);
            
            var uiCursorTarget = _selected?.GetComponentInParent<UiCursorTarget>();
            if (uiCursorTarget != null)
            {
                _uiCursor?.Set(uiCursorTarget, false);
            }
            
            _playerInput = _playerInput ?? GameplayFrame.Instance.PlayerInput;
        }

        private void LateUpdate()
        {
            // The selection is read back only on frames with new cursor-direction input, so
            // keyboard or pad navigation moves the cursor too.
            if (_playerInput != null && _playerInput.HasNewCursorDirection)
            {
                UpdateSelection(EventSystem.current.currentSelectedGameObject);
            }
        }

        private void UpdateSelection(GameObject selected)
        {
            if (_selected == selected)
            {
                return;
            }

            // A lost selection (null) is answered by putting the previous object back as selected
            // instead of leaving nothing; a repeat of the same object was ignored above.
            if (selected == null)
            {
                EventSystem.current.SetSelectedGameObject(_selected);
                return;
            }
            
            _selected = selected;
            var uiCursorTarget = _selected?.GetComponentInParent<UiCursorTarget>();
            if (uiCursorTarget != null)
            {
                _uiCursor?.Set(uiCursorTarget, true);
            }
        }
    }
}
