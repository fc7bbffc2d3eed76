/*
 * Shows one achievement badge as locked or unlocked. Setting IsUnlocked switches between the two
 * state objects and tints the ring Image on this GameObject, and Value says which achievement the
 * badge stands for.
 */
using Assets.Game.Scripts.Data;
using Assets.Utilities.Types.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Game.Scripts.Visual.UI
{
  [RequireComponent(typeof(Image))]
  public class AchievementBadge : MonoBehaviour
  {
    [SerializeField]
    private AchievementsHandler.AchievementValue _value;
    public AchievementsHandler.AchievementValue Value => _value;
    [SerializeField]
    private GameObject _lockedState;
    [SerializeField]
    private GameObject _unlockedState;
    [SerializeField]
    private Color _ringLockedColor;
    [SerializeField]
    private Color _ringUnlockedColor;

    private Image _image;
    private bool _isUnlocked;
    public bool IsUnlocked
    {
      get => _isUnlocked;
      set
      {
	_lockedState.SetActiveSafe(!value);
	_unlockedState.SetActiveSafe(value);
	
	// The Image is looked up the first time the setter runs and is cached after that, because no
	// other member fills _image.
	_image = _image ?? GetComponent<Image>();
	_image.color = value ? _ringUnlockedColor : _ringLockedColor;
	
	_isUnlocked = value;
      }
    }
  }
}
