/*
 * Shows an achievement badge a fixed delay after AchievementsHandler reports an unlock. It also
 * keeps the notification's position and scale in step with the camera's orthographic size. Awake
 * caches the main camera and, if a CameraDirector is present, applies an initial layout and
 * subscribes to size changes; it then subscribes to the unlock event.
 */
using Assets.Game.Scripts.Data;
using Assets.Game.Scripts.Visual.Effects;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.UI
{
  [DisallowMultipleComponent]
  public class AchievementUnlockedNotification : MonoBehaviour
  {
    [SerializeField]
    private bool _useReferenceOrthographicSize = true;
    [SerializeField]
    private int _referenceOrthographicSize = 4;
    [SerializeField, Range(0, 10)]
    private float _delay = 3;
    [SerializeField]
    private Animator _badge;
    private Camera _mainCamera;
    private bool _inProgress;
    
    private void Awake()
    {
      _mainCamera = Camera.main;
      var cameraDirector = _mainCamera.GetComponent<CameraDirector>();
      if (cameraDirector != null)
      {
	UpdateOffset(cameraDirector.DefaultOrthographicSize, cameraDirector.DefaultOrthographicSize);
	cameraDirector.OrthographicSizeChanged += UpdateOffset;
      }
      AchievementsHandler.Instance.AchievementUnlocked += OnAchievementUnlocked;
    }

    private void OnAchievementUnlocked(AchievementsHandler.AchievementValue value)
    {
      // _inProgress stays true from the first unlock until ShowBadge runs _delay seconds later.
      // Any unlock that arrives in that window is dropped, not queued.
      if (_inProgress)
      {
	return;
      }

      _inProgress = true;
      void ShowBadge()
      {
	_badge?.gameObject.SetActiveSafe(true);
	_inProgress = false;
      }
      this.ExecuteWithDelay(ShowBadge, _delay);
    }

    /// <summary>
    /// For an orthographic camera, y is half the view height and x is half the width. With a size
    /// of 4 on a 1920x1080 screen, x = 4/1080*1920 ≈ 7.11, so the position becomes (-7.11, -4).
    /// </summary>
    private void UpdateOffset(float activeOrthographicSize, float defaultOrthographicSize)
    {
      if (_useReferenceOrthographicSize)
      {
	// When the flag is set, the fixed reference size replaces the camera's default. With a
	// reference of 4 and an active size of 6, the scale is 1.5.
	defaultOrthographicSize = _referenceOrthographicSize;
      }
      
      var scale = activeOrthographicSize / defaultOrthographicSize;
	
      var y = activeOrthographicSize;
      var x = activeOrthographicSize / Screen.height * Screen.width;
      transform.localPosition = new Vector3(-x, -y, transform.localPosition.z);
      transform.localScale = new Vector3(scale, scale, 1);
    }
  }
}
