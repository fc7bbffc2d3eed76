/*
 * A Button that fires _confirmed only after being held for _confirmationDuration seconds, by
 * pointer or by the confirm button in the map input scheme. A coroutine eases a progress value
 * from 0 to 1, and the private State setter maps it to the fill bar and to idle, first-half and
 * second-half visuals. Releasing, leaving, deselecting, disabling or losing interactivity stops
 * the coroutine and resets State to 0. _coroutine holds the running hold, and no new hold starts
 * while it is set.
 */
using System.Collections;
using Assets.Game.Scripts.Audio;
using Assets.Game.Scripts.GameLogic;
using Assets.Utilities.Types.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Game.Scripts.Visual.UI
{
    public class MultiStepConfirmationButton : Button
    {
        [SerializeField] private float _confirmationDuration = 3f;
        
        [SerializeField] private GameObject _idleState;
        [SerializeField] private GameObject _firstHalfOfProgress;
        [SerializeField] private GameObject _secondHalfOfProgress;
        [SerializeField] private Image _progressbar;

        [SerializeField] private SoundEffect _soundEffect;
        [SerializeField] private UnityEvent _confirmed;
        
        private float _state;
        
        private Coroutine _coroutine;
        
        /// <summary>
        /// Visuals change only on crossings: leaving 0 shows the first-half object, reaching 0.5
        /// shows the second-half one, and any value at or below 0 restores idle.
        /// </summary>
        private float State
        {
            set
            {
                // 0.00001 is a small number and is enough for our current purpose 
                if(Mathf.Abs(value - _state) < 0.00001f)
                    return;

                if (value <= 0.0f)
                {
                    _progressbar.fillAmount = 0;
                    _idleState.SetActiveSafe(true);
                    _firstHalfOfProgress.SetActiveSafe(false);
                    _secondHalfOfProgress.SetActiveSafe(false);
                    _state = value;
                    return;
                }

                _progressbar.fillAmount = value;
                
                // A jump from 0 straight to 0.5 or more skips this branch and lands in the
                // second-half branch.
                if (value < 0.5f && _state <= 0f)
                {
                    _idleState.SetActiveSafe(false);
                    _firstHalfOfProgress.SetActiveSafe(true);
                    _secondHalfOfProgress.SetActiveSafe(false);
                }
                else if (value >= 0.5f && _state < 0.5f)
                {
                    _idleState.SetActiveSafe(false);
                    _firstHalfOfProgress.SetActiveSafe(false);
                    _secondHalfOfProgress.SetActiveSafe(true);
                }

                _state = Mathf.Clamp01(value);
            }
        }

        /// <summary>
        /// Resets the visuals only when progress is showing; a running hold coroutine is left
        /// untouched.
        /// </summary>
        public void Clear()
        {
            if (_state > 0f)
                State = 0f;
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);

            // Only a left-button press on an interactable button starts a hold, and only while no
            // coroutine is tracked.
            if(_coroutine != null || !IsInteractable() || eventData.button != PointerEventData.InputButton.Left)
                return;

            _coroutine = StartCoroutine(ExecuteDelete());
        }

        private IEnumerator ExecuteDelete()
        {
            _soundEffect.Play();
            
            float passedTime = 0;
            while (passedTime < _confirmationDuration)
            {
                passedTime += Time.deltaTime;
                float progress = passedTime / _confirmationDuration;

                if (progress > 1f)
                    progress = 1f;

                // Ease-out curve 1-(1-p)^2: at p 0.5 the bar is already at 0.75, and it passes the
                // 0.5 mark at about 29% of the duration, roughly 0.88 s with the default 3 s.
                State = 1f - (1f - progress) * (1f - progress);
                yield return new WaitForEndOfFrame();
            }
            
            // The button is back to idle before the listeners run.
            State = 0f;
            _confirmed?.Invoke();
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            
            if(_coroutine == null)
                return;

            StopCoroutine(_coroutine);
            _coroutine = null;
            State = 0f;
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);
            
            if(_coroutine == null)
                return;

            StopCoroutine(_coroutine);
            _coroutine = null;
            State = 0f;
        }

        protected override void OnDisable()
        {
            // Coroutines halt when the object is disabled, so the handle is cleared here; left
            // set, it would make the next press be refused.
            State = 0f;
            StopAllCoroutines();
            _coroutine = null;
            base.OnDisable();
        }
        
        protected override void OnEnable()
        {
            base.OnEnable();
            State = 0f;
        }
        
        /// <summary>
        /// Cancels a hold once the button falls back to the Normal selection state or stops being
        /// interactable. Otherwise, in the map input scheme, a confirm press starts a hold and its
        /// release cancels it, mirroring pointer down and up.
        /// </summary>
        private void LateUpdate()
        {
            if (currentSelectionState == SelectionState.Normal || !IsInteractable())
            {
                if(_coroutine == null)
                    return;
                
                StopCoroutine(_coroutine);
                _coroutine = null;
                State = 0f;
                
                return;
            }
            
            var playerInput = GameplayFrame.Instance.PlayerInput;

            if (!playerInput.InputEnabled || playerInput.InputScheme != PlayerInput.InputSchemes.Map)
                return;

            if (_coroutine == null)
            {
                if (playerInput.ConfirmButton == PlayerInput.ButtonState.OnPress)
                {
                    _coroutine = StartCoroutine(ExecuteDelete());
                }
            }
            else if (playerInput.ConfirmButton == PlayerInput.ButtonState.OnRelease)
            {
                StopCoroutine(_coroutine);
                _coroutine = null;
                State = 0f;
            }
        }
    }
}
