/*
 * Slides a hint panel (the first child) between a hidden and a visible local height, and drives
 * the label and the movement-key arrows on it. Show and Hide each stop whatever chain sits in
 * _coroutine and start a new slide there. After a show on a narrow screen the label hides after
 * three seconds, and a watcher brings it back whenever keys are held without producing gameplay
 * input. SetCursorOrientation picks one arrow; if the keys are already visible, they pulse first
 * and the instance stays in CriticalInstancesInActionCollection until the arrow has switched.
 */
using System.Collections;
using static Assets.Game.Scripts.Data.HintsList;
using Assets.Game.Scripts.GameLogic;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.UI
{
    public class HintsDisplay : MonoBehaviour
    {
        /// <summary>
        /// Width-to-height ratio below which the label is hidden again after a show: 1024x768 gives
        /// 1.33 and starts the hiding chain, while 1920x1080 gives 1.78 and leaves the label up.
        /// </summary>
        private const float MinRatioToHide = 1.61f;
        
        [SerializeField] [Range(0f, 1f)] private float _showHideDuration = 0.3f;
        [SerializeField] [Range(0f, 1f)] private float _pointOutDuration = 0.3f;
        
        [SerializeField] private GameObject _movementKeys;
        [SerializeField] private GameObject _up;
        [SerializeField] private GameObject _down;
        [SerializeField] private GameObject _left;
        [SerializeField] private GameObject _right;

        /// <summary>
        /// Local y values of the panel when out of view and in view; Show and Hide tween between
        /// them.
        /// </summary>
        [SerializeField] private float _yHidden;
        [SerializeField] private float _yVisible;
        
        private Transform _target;
        private UiSpriteLabel _label;
        /// <summary>
        /// One slot for whichever show, hide or label-timing coroutine is current, so each Show or
        /// Hide can stop the previous chain. The point-out pulse is not kept here.
        /// </summary>
        private Coroutine _coroutine;
        /// <summary>
        /// Rest scale of the movement keys, read once in Awake. Every pulse starts from it and
        /// returns to it, and OnDisable restores it, so scales never build up.
        /// </summary>
        private Vector3 _movementKeysScale;
        private bool _isHiding;

        public void Show()
        {
            // If the panel is already visible and not on its way out, there is nothing to do. A
            // Show during a running hide goes on and restarts the slide-in.
            if (gameObject.activeInHierarchy && !_isHiding)
            {
                return;
            }
            
            _isHiding = false;
            gameObject.SetActive(true);

            if (_coroutine != null)
            {
                StopCoroutine(_coroutine);
            }

            // The slide always starts from _yHidden, so a Show that interrupts a hide jumps back
            // to the hidden height instead of reversing from where it is.
            var position = _target.transform.localPosition;
            position.y = _yHidden;
            _target.transform.localPosition = position;
            _coroutine = StartCoroutine(ExecuteShow());
        }

        public void Hide()
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            
            if (_coroutine != null)
            {
                StopCoroutine(_coroutine);
            }
            
            // This mirrors Show by snapping to _yVisible first. _isHiding lets a later Show
            // interrupt the slide-out.
            var position = _target.transform.localPosition;
            position.y = _yVisible;
            _target.transform.localPosition = position;
            _isHiding = true;
            _coroutine = StartCoroutine(ExecuteHide());
        }

        public void SetCursorOrientation(InputDirection direction)
        {
            if (_movementKeys == null)
            {
                return;
            }
            
            // While the keys are hidden, the new arrow is set at once. Undefined turns the whole
            // key group off.
            if (!_movementKeys.activeInHierarchy)
            {
                _up.SetActiveSafe(direction == InputDirection.Up);
                _down.SetActiveSafe(direction == InputDirection.Down);
                _left.SetActiveSafe(direction == InputDirection.Left);
                _right.SetActiveSafe(direction == InputDirection.Right);
                _movementKeys.SetActiveSafe(direction != InputDirection.Undefined);
                return;
            }

            // When the keys are on screen they pulse first, and the arrow changes only when the
            // pulse ends. This coroutine is not stored in _coroutine, so Show and Hide leave it
            // running.
            CriticalInstancesInActionCollection.Add(this);
            
            StartCoroutine(ExecutePointOutCorrectDirection(() =>
            {
                _up.SetActiveSafe(direction == InputDirection.Up);
                _down.SetActiveSafe(direction == InputDirection.Down);
                _left.SetActiveSafe(direction == InputDirection.Left);
                _right.SetActiveSafe(direction == InputDirection.Right);
                _movementKeys.SetActiveSafe(direction != InputDirection.Undefined);
                
                CriticalInstancesInActionCollection.Remove(this);
            }));
        }

        /// <summary>
        /// Show and Hide use _target, so they rely on Awake having run. The label lookup includes
        /// inactive children.
        /// </summary>
        private void Awake()
        {
            _target = transform.GetChild(0);
            _label = transform.GetComponentInChildren<UiSpriteLabel>(true);
            _movementKeysScale = _movementKeys != null ? _movementKeys.transform.localScale : Vector3.one;
        }

        private void OnDisable()
        {
            // a point-out stopped with the object ends here: the keys get their size back and input is let through
            if (_movementKeys != null)
            {
                _movementKeys.transform.localScale = _movementKeysScale;
            }
            CriticalInstancesInActionCollection.Remove(this);
        }

        private IEnumerator ExecuteShow()
        {
            // t gathers frame time, and on the frame it reaches the duration, f is clamped to 1
            // and the label is shown. The curve 3f²-2f³ gives 0.5 at f = 0.5 and eases both ends.
            // With a duration of 0 the loop never runs, so the panel keeps _yHidden and the label
            // is not shown here.
            var t = 0f;
            while (t < _showHideDuration)
            {
                t += Time.deltaTime;
                var f = t / _showHideDuration;
                if (f >= 1f)
                {
                    _label.Show();
                    f = 1f;
                }
                    
                var p = -f * f * (2 * f - 3); // smoothstep
                var position = _target.localPosition;
                position.y = Mathf.Lerp(_yHidden, _yVisible, p);
                _target.localPosition = position;
                    
                yield return new WaitForEndOfFrame();
            }

            // The float cast keeps this from being integer division, where 1024/768 would give 1.
            _coroutine = (float)Screen.width / Screen.height < MinRatioToHide ? StartCoroutine(ExecuteHideLabels(3)) : null;
        }

        private IEnumerator ExecuteHideLabels(float delay)
        {
            // After the delay the label is hidden and the watcher below takes over the _coroutine
            // slot.
            yield return new WaitForSeconds(delay);
            
            _label.Hide();
            _coroutine = StartCoroutine(ExecuteObserveWrongPlayerInput());
        }

        private IEnumerator ExecuteObserveWrongPlayerInput()
        {
            var playerInput = GameplayFrame.Instance.PlayerInput;
            while (true)
            {
                // A held key or mouse button while gameplay input is live, when PlayerInput
                // reports no input and the left button is up, counts as a wrong key. The label
                // comes back and the 3-second hide chain restarts. This loop never ends by itself;
                // Show, Hide or disabling stops it.
                if (playerInput.InputEnabled &&
                    playerInput.InputScheme == PlayerInput.InputSchemes.Gameplay &&
                    Input.anyKey)
                {
                    var inputReceived = playerInput.HasAnyInput || Input.GetMouseButton(0);
                    if (!inputReceived)
                    {
                        StopCoroutine(_coroutine);
            
                        _label.Show();
                        _coroutine = StartCoroutine(ExecuteHideLabels(3));
                    }
                }
                yield return new WaitForEndOfFrame();
            }
        }

        private IEnumerator ExecuteHide()
        {
            // Uses the same timing and curve as ExecuteShow, run from _yVisible to _yHidden. At
            // the end the slot is cleared and the object turned off, after which Hide returns
            // early until Show runs again.
            var t = 0f;
            while (t < _showHideDuration)
            {
                t += Time.deltaTime;
                var f = t / _showHideDuration;
                if (f >= 1f)
                {
                    _label.Show();
                    f = 1f;
                }
                    
                var p = -f * f * (2 * f - 3); // smoothstep
                var position = _target.localPosition;
                position.y = Mathf.Lerp(_yVisible, _yHidden, p);
                _target.localPosition = position;
                    
                yield return new WaitForEndOfFrame();
            }

            _coroutine = null;
            gameObject.SetActiveSafe(false);
        }

        private IEnumerator ExecutePointOutCorrectDirection(System.Action done)
        {
            // Both ends come from the Awake scale. The ease-out 1-(f-1)² reaches 0.75 of the way
            // to 1.5x at half time, and the scale snaps back before done runs.
            var originalScale = _movementKeysScale;
            var targetScale = _movementKeysScale * 1.5f;

            var t = 0f;
            while (t < _pointOutDuration)
            {
                t += Time.deltaTime;
                var f = t / _pointOutDuration;
                if (f >= 1f)
                {
                    f = 1f;
                }
                
                var p = 1 - (f - 1) * (f - 1);
                _movementKeys.transform.localScale = Vector3.Lerp(originalScale, targetScale, p);
                    
                yield return new WaitForEndOfFrame();
            }
            
            _movementKeys.transform.localScale = originalScale;
            done();
        }
    }
}
