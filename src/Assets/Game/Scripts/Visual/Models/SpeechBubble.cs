/*
 * Shows a speech bubble that tells the player which input to press, with separate gamepad and
 * keyboard prompt objects. Show records the content and plays a big or small appear animation.
 * AppearAnimationFinished then turns on the prompt matching that content for each device, and
 * HideAnimationStarted turns every prompt off. OnEnable registers the bubble as the static active
 * one and subscribes to device changes, which switch between the gamepad and keyboard roots.
 * OnDisable undoes both unless the application is quitting, and LateUpdate eases the bubble toward
 * an optional target transform.
 */
using Assets.Game.Scripts.Utilities;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Models
{
    [RequireComponent(typeof(Animator))]
    [DisallowMultipleComponent]
    public class SpeechBubble : MonoBehaviour
    {
        /// <summary>
        /// Which prompt to reveal. None matches no prompt, so after the appear animation every
        /// prompt stays off.
        /// </summary>
        public enum Content
        {
            None,
            Movement,
            Undo,
            MoveRight,
            Confirm
        }

        [SerializeField]
        private GameObject _gamePad;
        [SerializeField]
        private GameObject _gamePadMovementInput;
        [SerializeField]
        private GameObject _gamePadUndoInput;
        [SerializeField]
        private GameObject _gamePadMoveRightInput;
        [SerializeField] 
        private GameObject _gamePadConfirmInput;
        
        [SerializeField]
        private GameObject _keyboard;
        [SerializeField]
        private GameObject _keyboardMovementInput;
        [SerializeField]
        private GameObject _keyboardUndoInput;
        [SerializeField]
        private GameObject _keyboardMoveRightInput;
        [SerializeField] 
        private GameObject _keyboardConfirmInput;
        
        [SerializeField]
        private Transform _targetPosition;
        [SerializeField]
        private float _followTargetPositionSpeed = 10f;

        private Animator _animator;
        /// <summary>
        /// Set by Show and read when the appear animation finishes and by Hide, so Hide plays the
        /// same big or small variant as the last Show.
        /// </summary>
        private Content _showedContent;
        
        /// <summary>
        /// Set in OnEnable and set to null in OnDisable, except after quitting has begun.
        /// </summary>
        public static SpeechBubble ActiveSpeechBubble;
        /// <summary>
        /// Set on application quit so that OnDisable skips the unsubscribe and the clearing of
        /// ActiveSpeechBubble.
        /// </summary>
        private bool _quitting;

        /// <summary>
        /// For each device, only the object matching _showedContent ends up active. Only the device
        /// root chosen in OnEnable or by a device change is shown, so a single prompt is visible.
        /// </summary>
        public void AppearAnimationFinished()
        {
            _gamePadConfirmInput.SetActiveSafe(_showedContent == Content.Confirm);
            _gamePadMovementInput.SetActiveSafe(_showedContent == Content.Movement);
            _gamePadMoveRightInput.SetActiveSafe(_showedContent == Content.MoveRight);
            _gamePadUndoInput.SetActiveSafe(_showedContent == Content.Undo);

            _keyboardConfirmInput.SetActiveSafe(_showedContent == Content.Confirm);
            _keyboardMovementInput.SetActiveSafe(_showedContent == Content.Movement);
            _keyboardMoveRightInput.SetActiveSafe(_showedContent == Content.MoveRight);
            _keyboardUndoInput.SetActiveSafe(_showedContent == Content.Undo);
        }
        
        public void HideAnimationStarted()
        {
            _gamePadMovementInput.SetActiveSafe(false);
            _gamePadUndoInput.SetActiveSafe(false);
            _gamePadMoveRightInput.SetActiveSafe(false);
            _gamePadConfirmInput.SetActiveSafe(false);

            _keyboardMovementInput.SetActiveSafe(false);
            _keyboardUndoInput.SetActiveSafe(false);
            _keyboardMoveRightInput.SetActiveSafe(false);
            _keyboardConfirmInput.SetActiveSafe(false);
        }

        public void Show(Content content)
        {
            _showedContent = content;
            // Cached on first use. RequireComponent ensures an Animator exists on this object.
            _animator = _animator ?? GetComponent<Animator>();
            // Content.Movement plays speech_bubble_appear_big. Any other content, None included,
            // plays speech_bubble_appear_small.
            _animator.Play("speech_bubble_appear_" + (_showedContent == Content.Movement ? "big" : "small"));

            if (_targetPosition == null)
            {
                return;
            }

            // Snaps to the target at once, so the LateUpdate easing begins at the target instead
            // of gliding in from the old spot.
            transform.position = _targetPosition.position;
        }

        public void Hide()
        {
            _animator = _animator ?? GetComponent<Animator>();
            // Uses the variant of the last Show, so a big bubble hides with the big animation.
            _animator.Play("speech_bubble_hide_" + (_showedContent == Content.Movement ? "big" : "small"));
        }

        private void OnApplicationQuit()
        {
            _quitting = true;
        }

        private void OnDisable()
        {
            if (_quitting)
            {
                return;
            }

            // Mirrors the subscription made in OnEnable.
            DesktopDeviceInputInfo.Instance.InputDeviceChanged -= InfoOnInputDeviceChanged;
            ActiveSpeechBubble = null;
        }

        private void OnEnable()
        {
            // All prompts start hidden. They appear only once AppearAnimationFinished runs.
            _gamePadMovementInput.SetActiveSafe(false);
            _gamePadUndoInput.SetActiveSafe(false);
            _gamePadMoveRightInput.SetActiveSafe(false);
            _gamePadConfirmInput.SetActiveSafe(false);

            _keyboardMovementInput.SetActiveSafe(false);
            _keyboardUndoInput.SetActiveSafe(false);
            _keyboardMoveRightInput.SetActiveSafe(false);
            _keyboardConfirmInput.SetActiveSafe(false);
            
            ActiveSpeechBubble = this;

            DesktopDeviceInputInfo info = DesktopDeviceInputInfo.Instance;
            DesktopDeviceInputInfo.InputDeviceType deviceType = info.ActiveInputDeviceType;

            // Undefined falls back to keyboard, so one device root is visible when enabled.
            if (deviceType == DesktopDeviceInputInfo.InputDeviceType.Undefined)
            {
                deviceType = DesktopDeviceInputInfo.InputDeviceType.KeyboardAndMouse;
            }

            _gamePad.SetActiveSafe(deviceType == DesktopDeviceInputInfo.InputDeviceType.GamePad);
            _keyboard.SetActiveSafe(deviceType == DesktopDeviceInputInfo.InputDeviceType.KeyboardAndMouse);
            info.InputDeviceChanged += InfoOnInputDeviceChanged;
        }

        private void InfoOnInputDeviceChanged(DesktopDeviceInputInfo.InputDeviceType deviceType)
        {
            // An Undefined notification leaves the current root visible instead of hiding both.
            if (deviceType == DesktopDeviceInputInfo.InputDeviceType.Undefined)
            {
                return;
            }

            _gamePad.SetActiveSafe(deviceType == DesktopDeviceInputInfo.InputDeviceType.GamePad);
            _keyboard.SetActiveSafe(deviceType == DesktopDeviceInputInfo.InputDeviceType.KeyboardAndMouse);
        }

        private void LateUpdate()
        {
            // Keeps the gamepad root at the keyboard root's position, so both prompt sets share
            // one anchor.
            _gamePad.transform.position = _keyboard.transform.position;

            if (_targetPosition == null)
            {
                return;
            }

            // Frame-rate scaled easing. At 60 fps and speed 10 the factor is about 0.167, closing
            // about a sixth of the gap each frame. At 10 fps or lower the factor reaches 1 and
            // Lerp snaps onto the target.
            transform.position = Vector3.Lerp(transform.position, _targetPosition.position, Time.deltaTime * _followTargetPositionSpeed);
        }
    }
}
