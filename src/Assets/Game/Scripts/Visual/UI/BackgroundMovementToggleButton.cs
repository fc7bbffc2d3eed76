/*
 * Toggles background pattern movement on BackgroundPatternManager and shows the on or off sprite
 * to match. Awake hooks up the click handler, which flips the setting, updates the sprite and
 * plays a sound.
 */
using Assets.Game.Scripts.Audio;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Game.Scripts.Visual.UI
{
  [RequireComponent(typeof(Button), typeof(Image))]
  public class BackgroundMovementToggleButton: MonoBehaviour
  {
    [SerializeField]
    private Sprite _on;
    [SerializeField]
    private Sprite _off;
    [SerializeField]
    private SoundEffect _soundEffect;
    private Image _image;

    private void Awake()
    {
      _image = GetComponent<Image>();
      GetComponent<Button>().onClick.AddListener(
	() =>
	{
	  var instance = BackgroundPatternManager.Instance;
	  instance.EnableBackgroundMovement = !instance.EnableBackgroundMovement;
	  _image.sprite = instance.EnableBackgroundMovement ? _on : _off;
	  _soundEffect?.Play();
	});
    }

    /// <summary>
    /// The sprite is synced again on every enable, so it shows the current setting even if it
    /// changed while this button was inactive.
    /// </summary>
    private void OnEnable()
    {
      _image.sprite = BackgroundPatternManager.Instance.EnableBackgroundMovement ? _on : _off;
    }
  }
}
