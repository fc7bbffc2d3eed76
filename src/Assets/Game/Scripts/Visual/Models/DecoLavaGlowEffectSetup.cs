/*
 * Asset holding glow colour, peak blend weight (strength) and pulse rate in cycles per second
 * (speed), read by DecoLavaGlowEffect when it creates its shared updater.
 */
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Models
{
    [CreateAssetMenu(fileName = "DecoLavaGlowEffectSetup", menuName = "Deco/Deco Lava Glow Effect Setup")]
    public class DecoLavaGlowEffectSetup : ScriptableObject
    {
        [SerializeField]
        Color _glowColor = default;
        [SerializeField]
        float _strength = 0;
        [SerializeField]
        float _speed = 0;

        public Color GlowColor { get { return _glowColor; } }
        public float Strength { get { return _strength; } }
        public float Speed { get { return _speed; } }
    }
}
