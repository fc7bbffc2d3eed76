/*
 * ShowSparkles turns on the sparkle particles and plays the sound effect, but only if each one is
 * assigned. Done hides the badge by deactivating its own GameObject.
 */
using Assets.Game.Scripts.Audio;
using Assets.Game.Scripts.Visual.Effects;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.UI
{
  public class AchievementUnlockNotificationBadge : MonoBehaviour
  {
    [SerializeField]
    private SparkleParticles _particles;
    [SerializeField]
    private SoundEffect _soundEffect;

    private void ShowSparkles()
    {
      _particles?.gameObject.SetActiveSafe(true);
      _soundEffect?.Play();
    }

    private void Done()
    {
      gameObject.SetActive(false);
    }
  }
}
