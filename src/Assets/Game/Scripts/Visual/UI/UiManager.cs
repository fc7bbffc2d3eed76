/*
 * Acts as a single scene-wide UI controller. It switches between in-game layouts built from a
 * right panel, a hints display and a snapshots display, and turns the main menu button on and off
 * when the puzzle map's visibility changes. It also keeps panels, the hints unlock animation and
 * the cursor placed and scaled to the main camera's orthographic size. Instance or Awake claims
 * the singleton and runs Init once. Start then wires up the camera director, player input, effects
 * collection and puzzle map that ManagedLateUpdate relies on.
 */
using System;
using Assets.Game.Scripts.GameLogic;
using Assets.Game.Scripts.Visual.Effects;
using Assets.Game.Scripts.Visual.Models;
using Assets.Utilities.Runtime;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.UI
{
    [DisallowMultipleComponent]
    public class UiManager : MonoBehaviour, IManagedLateUpdate, IMonoBehaviourExtension
    {
        /// <summary>
        /// The value stored by ShowInGameUi decides which panel HideInGameUi hides and whether
        /// SwitchToDefaultInGameUi does anything.
        /// </summary>
        public enum InGameUiSetup
        {
            Default,
            DefaultWithoutHintsButton,
            SnapshotsAndHintsDisplays,
        }
        
        [Header("General")]
        [SerializeField] private CustomMouseCursor _customMouseCursor;
        [SerializeField] private bool _useReferenceOrthographicSize;
        [SerializeField] private int _referenceOrthographicSize = 4;

        [Header("In Game")]
        [SerializeField] private PanelVisibilityBehaviour _inGameRightPanel;
        [SerializeField] private SnapshotsDisplay _snapshotsDisplay;
        [SerializeField] private HintsDisplay _hintsDisplay;
        [SerializeField] private Transform _hintsUnlockAnimationRoot;
        [SerializeField] private ScrollAnimationHandler _scrollAnimationHandler;

        [Header("Map")]
        [SerializeField] private CollectedStarsDisplay _collectedStarsDisplay;
        [SerializeField] private MainMenuDisplay _mainMenuDisplay;

        [Header("Dependencies")]
        [SerializeField] private Tutorials _tutorials;

        private static UiManager _instance;
        private static bool _quitting;

        /// <summary>
        /// Returns null once OnApplicationQuit has run, so nothing is found or created during
        /// shutdown. Otherwise it takes an existing UiManager in the scene, or adds one on a new
        /// GameObject.
        /// </summary>
        public static UiManager Instance
        {
            get
            {
                if (_quitting) return null;
                if (_instance != null) return _instance;
                var instance = FindObjectOfType<UiManager>() ?? new GameObject(typeof(UiManager).Name).AddComponent<UiManager>();
                // AddComponent runs Awake at once, which may already have set _instance, so the ??
                // keeps that value. Init is guarded by _initialized, so calling it here again is
                // harmless.
                return (_instance ?? (_instance = instance)).Init();
            }
        }

        private Camera _mainCamera;
        private PlayerInput _playerInput;
        private EffectsCollection _effectsCollection;
        private float _zoomScale;
        private bool _mouseButtonDown;
        private bool _initialized;

        private PuzzleMap _puzzleMap;
        private bool _puzzleMapIsActive;

        public MonoBehaviour Behaviour => this;
        public InGameUiSetup ActiveInGameUiSetup => _inGameUiSetup;

        private InGameUiSetup _inGameUiSetup;

        /// <summary>
        /// The snapshots display is shown for every setup, and only the layout-specific panel
        /// differs.
        /// </summary>
        public void ShowInGameUi(InGameUiSetup setup)
        {
            switch (setup)
            {
                case InGameUiSetup.Default:
                    _inGameRightPanel.Show();
                    break;
                 case InGameUiSetup.DefaultWithoutHintsButton:
                     _inGameRightPanel.Show(displayHintsButton: false);
                     break;
                case InGameUiSetup.SnapshotsAndHintsDisplays:
                    _hintsDisplay.Show();
                    break;
            }
            
            _snapshotsDisplay.Show();

            _inGameUiSetup = setup;
        }

        /// <summary>
        /// Leaves _inGameUiSetup unchanged, so a later Show or Switch still sees the last layout.
        /// </summary>
        public void HideInGameUi()
        {
            if (_inGameUiSetup == InGameUiSetup.SnapshotsAndHintsDisplays)
            {
                _hintsDisplay.Hide();
            }
            else
            {
                _inGameRightPanel.Hide();    
            }
            
            _snapshotsDisplay.Hide();
        }

        /// <summary>
        /// Only moves from SnapshotsAndHintsDisplays to Default. This instance stays registered in
        /// CriticalInstancesInActionCollection for the panel's fade duration, then the delayed call
        /// removes it.
        /// </summary>
        public void SwitchToDefaultInGameUi()
        {
            if (_inGameUiSetup != InGameUiSetup.SnapshotsAndHintsDisplays) return;
            CriticalInstancesInActionCollection.Add(this);
            _inGameRightPanel.Show();
            _hintsDisplay.Hide();
            this.ExecuteWithDelay(() => CriticalInstancesInActionCollection.Remove(this),
                _inGameRightPanel.FadeDuration);
            _inGameUiSetup = InGameUiSetup.Default;
        }

        public void ShowMapUi()
        {
        }

        public void HideMapUi()
        {
            _collectedStarsDisplay?.Hide();
        }
        
        /// <summary>
        /// Uses the _zoomScale last computed by UpdateOffset, so the scroll matches the current
        /// camera zoom. The done callback is handed to ExecuteIfTrue with the handler's Finished
        /// flag as its condition.
        /// </summary>
        public void ShowHintsUnlockAnimation(Action done)
        {
            _inGameRightPanel.Hide();
            _snapshotsDisplay.Hide();

            _scrollAnimationHandler.transform.localScale = new Vector3(_zoomScale, _zoomScale, 1);
            _scrollAnimationHandler.gameObject.SetActiveSafe(true);

            this.ExecuteIfTrue(done, () => _scrollAnimationHandler.Finished);
        }

        public void HideHintsUnlockAnimation()
        {
            _scrollAnimationHandler.gameObject.SetActiveSafe(false);
        }

        public void ManagedLateUpdate()
        {
            if (_puzzleMap != null)
            {
                // The button is wanted only while the map is active, no loading screen is up, and
                // the tutorials are either missing, inactive, or have finished the map tutorial.
                var desiredState = _puzzleMap.IsActive && !LoadingScreen.IsActive &&
                                   (_tutorials == null || !_tutorials.gameObject.activeSelf ||
                                    _tutorials.CurrentMapTutorialState == Tutorials.MapTutorialState.Finished);
                
                
                // Acting only when the wanted state differs from _puzzleMapIsActive means
                // Show/Hide run on transitions rather than on every frame.
                if (_puzzleMapIsActive != desiredState)
                {
                    if (desiredState)
                        _mainMenuDisplay?.ShowMainMenuButton();
                    else
                        _mainMenuDisplay?.HideMainMenuButton();

                    _puzzleMapIsActive = desiredState;
                }
            }

            // Click handling is skipped without effects or input, while input is disabled, or
            // under the Tilt scheme.
            if (_effectsCollection == null ||
                _playerInput == null ||
                !_playerInput.InputEnabled ||
                _playerInput.InputScheme == PlayerInput.InputSchemes.Tilt) return;

            GetClickPosition(out var clickPosition);
        }

        /// <summary>
        /// Hides the right panel exactly once, so it starts hidden until ShowInGameUi or
        /// SwitchToDefaultInGameUi shows it.
        /// </summary>
        private UiManager Init()
        {
            if (_initialized) return this;
            _inGameRightPanel.gameObject.SetActiveSafe(false);
            _initialized = true;
            return this;
        }

        private void Awake()
        {
            // A second UiManager destroys its whole GameObject, and the first one stays the
            // singleton.
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }

            _instance = this;
            Init();
        }

        private void Start()
        {
            _mainCamera = Camera.main;
            var cameraDirector = _mainCamera.GetComponent<CameraDirector>();
            if (cameraDirector != null)
            {
                // Applying the default size once sets _zoomScale and the positions before the
                // first OrthographicSizeChanged event arrives.
                UpdateOffset(cameraDirector.DefaultOrthographicSize, cameraDirector.DefaultOrthographicSize);
                cameraDirector.OrthographicSizeChanged += UpdateOffset;
            }

            _playerInput = GameplayFrame.Instance.PlayerInput;
            _effectsCollection = EffectsCollection.Instance;
            _puzzleMap = GameplayFrame.Instance.PuzzleMap;
        }

        private void OnApplicationQuit()
        {
            _quitting = true;
        }

        private void OnDestroy()
        {
            // While quitting, _instance is left as it is, and the _quitting flag already makes
            // Instance return null.
            if (_quitting) return;
            if (_instance == this) _instance = null;
        }

        private void UpdateOffset(float activeOrthographicSize, float defaultOrthographicSize)
        {
            // With the reference flag set, zoom is measured against the fixed
            // _referenceOrthographicSize instead of the camera director's default.
            if (_useReferenceOrthographicSize) defaultOrthographicSize = _referenceOrthographicSize;
            // Example: active size 6 against default 4 gives a scale of 1.5 for the panels, the
            // cursor and later the scroll animation.
            _zoomScale = activeOrthographicSize / defaultOrthographicSize;

            // Orthographic size is half the view height in world units, so multiplying by the
            // aspect ratio gives half the view width. For example, 5 / 1080 * 1920 is about 8.89,
            // which places the panel on the right screen edge.
            var offset = activeOrthographicSize / Screen.height * Screen.width;
            
            var origin = _mainCamera.transform.position;
            var rightTarget = new Vector3(origin.x + offset, origin.y, 0);
            _inGameRightPanel.transform.position = rightTarget;
            _inGameRightPanel.transform.localScale = new Vector3(_zoomScale, _zoomScale, 1);

            // Raising the point by the orthographic size moves the hints display to the top-right
            // corner of the view.
            rightTarget.y += activeOrthographicSize;
            _hintsDisplay.transform.position = rightTarget;
            _hintsDisplay.transform.localScale = new Vector3(_zoomScale, _zoomScale, 1);

            if (_hintsUnlockAnimationRoot != null)
            {
                var animationTarget = origin;
                // Only x and y follow the camera, and the root keeps its own depth.
                animationTarget.z = _hintsUnlockAnimationRoot.position.z;
                _hintsUnlockAnimationRoot.position = animationTarget;
            }
            
            _customMouseCursor.transform.localScale = new Vector3(_zoomScale, _zoomScale, 1);
        }

        /// <summary>
        /// True only on the frame the first touch begins, and the position then holds that touch's
        /// screen coordinates.
        /// </summary>
        private static bool GetTapPosition(out Vector2 clickPosition)
        {
            clickPosition = Vector2.zero;
            if (Input.touchCount < 1) return false;
            var touch = Input.GetTouch(0);
            if (touch.phase != TouchPhase.Began) return false; 
            clickPosition = touch.position;
            return true;
        }

        /// <summary>
        /// Edge detection on the left button. It returns true only on the first frame the button is
        /// seen held after having been released, and _mouseButtonDown keeps it false until the
        /// button is let go.
        /// </summary>
        private bool GetClickPosition(out Vector2 clickPosition)
        {
            clickPosition = Vector2.zero;
            
            var pushAcknowledged = false;
            
            if (!_mouseButtonDown)
            {
                if (Input.GetMouseButton(0))
                {
                    pushAcknowledged = true;
                    _mouseButtonDown = true;
                }
            }
            else if (!Input.GetMouseButton(0))
            {
                _mouseButtonDown = false;
            }

            if (pushAcknowledged)
                clickPosition = Input.mousePosition;

            return pushAcknowledged;   
        }
    }
}
