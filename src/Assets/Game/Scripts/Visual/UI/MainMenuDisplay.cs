/*
 * Coordinates the main menu: the corner button, the star blend and the menu panel. A four-state
 * machine allows a toggle only when fully open or fully closed. The map and the panel are swapped
 * at the moment the stars cover the view. The display keeps itself at the top-right of the
 * orthographic camera view, repositioning on each resolution change.
 */
using Assets.Game.Scripts.GameLogic;
using Assets.Game.Scripts.Utilities;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.UI
{
    public class MainMenuDisplay : MonoBehaviour
    {
        /// <summary>
        /// Opening and Closing last for a running blend. ToggleState acts only in Closed or Open,
        /// so toggles during a blend are dropped.
        /// </summary>
        private enum MainMenuState
        {
            Closed = 0,
            Closing = 1,
            Open = 2,
            Opening = 3,
        }
        
        [SerializeField] private MainMenuButton _mainMenuButton;
        [SerializeField] private MainMenuUi _mainMenuUi;
        [SerializeField] private MainMenuBlend _mainMenuBlend;

        private MainMenuState _state;

        private Collider2D _mainMenuButtonCollider;
        private bool _isMainMenuButtonVisible;

        private bool _initialized;
        
        /// <summary>
        /// True during Opening and Closing as well as Open.
        /// </summary>
        public bool IsOpen => _state != MainMenuState.Closed;

        public void ShowMainMenuButton()
        {
            if (_isMainMenuButtonVisible)
            {
                return;
            }
            
            Init();
            
            // The visible flag is set only when the slide-in finishes, so a second call before
            // then still reaches Show, which returns early if the button is already active.
            _mainMenuButton.Show(() =>
            {
                _isMainMenuButtonVisible = true;
            });
        }

        public void HideMainMenuButton()
        {
            // This checks the display's own object, not the button's.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            
            _isMainMenuButtonVisible = false;
            Init();
            _mainMenuButton.Hide();
        }

        public void ToggleState()
        {
            switch (_state)
            {
                case MainMenuState.Closed:
                    Open();
                    break;
                case MainMenuState.Open:
                    Close();
                    break;
            }
        }
        
        public bool IsTarget(Vector3 clickPosition)
        {
            if (_mainMenuButtonCollider == null)
            {
                return false;
            }
            return _mainMenuButtonCollider.OverlapPoint(clickPosition);
        }
        
        private void Awake()
        {
            Init();
        }

        /// <summary>
        /// The event is static, so without unsubscribing, a destroyed display would still be
        /// called.
        /// </summary>
        private void OnDestroy()
        {
            VideoSettings.ResolutionChanged -= VideoSettingsOnResolutionChanged;
        }

        /// <summary>
        /// Init runs only once and is called from Awake and from both button methods, so those
        /// methods work even if they run before Awake. It positions the display straight away and
        /// then on every resolution change.
        /// </summary>
        private void Init()
        {
            if (_initialized)
            {
                return;
            }

            _mainMenuButtonCollider = _mainMenuButton.GetComponent<Collider2D>();
            VideoSettingsOnResolutionChanged(Screen.width, Screen.height);
            VideoSettings.ResolutionChanged += VideoSettingsOnResolutionChanged;
            _initialized = true;
        }
        
        /// <summary>
        /// Map and panel are swapped inside fullCovered, while the stars hide the view. The state
        /// becomes Open only after the stars have cleared.
        /// </summary>
        private void Open()
        {
            if (_state != MainMenuState.Closed)
            {
                return;
            }

            _state = MainMenuState.Opening;
            
            _mainMenuBlend.Blend(() =>
            {
                GameplayFrame.Instance.PuzzleMap.Hide();
                
                _mainMenuUi.Show(null);
            }, () =>
            {
                _state = MainMenuState.Open;
            });
        }
        
        private void Close()
        {
            if (_state != MainMenuState.Open)
            {
                return;
            }
            
            _state = MainMenuState.Closing;
            
            _mainMenuBlend.Blend(() =>
            {
                GameplayFrame.Instance.PuzzleMap.Show(true);
                
                _mainMenuUi.Hide(null);
            }, () =>
            {
                _state = MainMenuState.Closed;
            });
        }
        
        /// <summary>
        /// x is the half-width of the orthographic view (size/height*width) and y is its
        /// half-height. With size 5 at 1920x1080, x ≈ 8.89 and y = 5. z follows the button.
        /// </summary>
        private void VideoSettingsOnResolutionChanged(int width, int height)
        {
            var cameraSize = Camera.main.orthographicSize;
            var newX = cameraSize / height * width;
            transform.localPosition = new Vector3(newX, cameraSize, _mainMenuButton.transform.localPosition.z);
        }
    }
}
