/*
 * A persistent, lazily created singleton that decides whether the player last used keyboard and
 * mouse or a gamepad, and raises InputDeviceChanged when that changes. Observation needs
 * GameplayFrame.Instance and its PlayerInput, so LateUpdate retries it every frame until both
 * exist. Each frame records a timestamp for keyboard or mouse activity and another for gamepad
 * activity, and the newer one picks the device. After OnApplicationQuit, Instance returns null so
 * nothing new is created during shutdown.
 */
using System;
using Assets.Game.Scripts.GameLogic;
using Rewired;
using UnityEngine;

namespace Assets.Game.Scripts.Utilities
{
    [DisallowMultipleComponent]
    public class DesktopDeviceInputInfo : MonoBehaviour
    {
        #region Fields

        private static DesktopDeviceInputInfo _instance;
        private static bool _quitting;
        private InputDeviceType _inputDeviceType = InputDeviceType.Undefined;
        private PlayerInput _playerInput;
        private Vector3 _lastMousePosition;
        private long _keyboardMouseInputTimeStamp;
        private long _gamePadInputTimeStamp;
        private bool _observing;
        private bool _initialized;

        #endregion


        #region Events

        public event Action<InputDeviceType> InputDeviceChanged;

        #endregion


        #region Properties

        /// <summary>
        /// Returns null while quitting. Otherwise it reuses the cached instance, finds one in the
        /// scene, or creates a new GameObject. AddComponent runs Awake, which also calls Init, and
        /// _initialized keeps observation from starting twice. Init returns this, so the result is
        /// what gets cached.
        /// </summary>
        public static DesktopDeviceInputInfo Instance => _quitting
            ? null
            : _instance
                ? _instance
                : (_instance = (FindObjectOfType<DesktopDeviceInputInfo>()
                                ?? new GameObject(nameof(DesktopDeviceInputInfo)).AddComponent<DesktopDeviceInputInfo>())
                    .Init());

        public InputDeviceType ActiveInputDeviceType => _inputDeviceType;

        #endregion


        #region Methods

        private DesktopDeviceInputInfo Init()
        {
            if (_initialized)
            {
                return this;
            }

            StartObservation();

            _initialized = true;

            return this;
        }

        private void StartObservation()
        {
            if (GameplayFrame.Instance == null)
            {
                return;
            }

            _playerInput = GameplayFrame.Instance.PlayerInput;
            if (_playerInput == null)
            {
                return;
            }

            _lastMousePosition = Input.mousePosition;
            // Both timestamps start equal. In Steam Big Picture mode the gamepad timestamp is set
            // one tick later, so the gamepad counts as the newer device from the start.
            _gamePadInputTimeStamp = _keyboardMouseInputTimeStamp = DateTime.Now.Ticks;

            var bigPictureMode = SteamHandler.Running && SteamHandler.Instance.IsSteamInBigPictureMode;
            if (bigPictureMode)
            {
                _gamePadInputTimeStamp++;
            }

            _inputDeviceType = bigPictureMode ? InputDeviceType.GamePad : InputDeviceType.KeyboardAndMouse;
            InputDeviceChanged?.Invoke(_inputDeviceType);
            _observing = true;
        }

        #region Unity callbacks

        private void Awake()
        {
            // A second instance destroys its own GameObject, so only the first survives scene
            // loads.
            if (_instance && _instance != this)
            {
                Destroy(gameObject);
                return;
            }

            _instance = this;
            DontDestroyOnLoad(gameObject);
            Init();
        }

        private void OnApplicationQuit() => _quitting = true;

        private void OnDestroy()
        {
            // During shutdown the static reference is left as it is; Instance returns null then
            // anyway.
            if (_quitting)
            {
                return;
            }

            if (_instance == this)
            {
                _instance = null;
            }
        }

        private void LateUpdate()
        {
            if (!_observing)
            {
                StartObservation();
            }

            if (!_observing)
            {
                return;
            }

            // These snapshots let the method return early when neither device gave input this
            // frame.
            var keyboardMouseInputTimeStamp = _keyboardMouseInputTimeStamp;
            var gamePadInputTimeStamp = _gamePadInputTimeStamp;

            // Keyboard input, or any mouse movement since the last frame, counts as
            // keyboard-and-mouse activity.
            if (_playerInput.InputType == ControllerType.Keyboard || Input.mousePosition != _lastMousePosition)
            {
                _lastMousePosition = Input.mousePosition;
                _keyboardMouseInputTimeStamp = DateTime.Now.Ticks;
            }

            if (_playerInput.InputType == ControllerType.Joystick && _playerInput.HasAnyInput)
            {
                _gamePadInputTimeStamp = DateTime.Now.Ticks;
            }

            if (keyboardMouseInputTimeStamp == _keyboardMouseInputTimeStamp && gamePadInputTimeStamp == _gamePadInputTimeStamp)
            {
                return;
            }

            // The newer timestamp wins. With keyboard and mouse at 1000 ticks and gamepad at 1005,
            // the device becomes GamePad. Equal timestamps keep the current type, and no event
            // fires when the type is already set.
            if (_gamePadInputTimeStamp > _keyboardMouseInputTimeStamp)
            {
                // Device type changed to GamePad.

                if (_inputDeviceType == InputDeviceType.GamePad)
                {
                    return;
                }

                _inputDeviceType = InputDeviceType.GamePad;
                InputDeviceChanged?.Invoke(_inputDeviceType);
            }
            else if (_gamePadInputTimeStamp < _keyboardMouseInputTimeStamp)
            {
                // Device type changed to KeyboardAndMouse

                if (_inputDeviceType == InputDeviceType.KeyboardAndMouse)
                {
                    return;
                }

                _inputDeviceType = InputDeviceType.KeyboardAndMouse;
                InputDeviceChanged?.Invoke(_inputDeviceType);
            }
        }

        #endregion

        #endregion


        #region Nested

        public enum InputDeviceType
        {
            GamePad,
            KeyboardAndMouse,
            Undefined,
        }

        #endregion
    }
}
