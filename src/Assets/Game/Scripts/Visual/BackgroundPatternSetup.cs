/*
 * Pushes a pattern texture, two colours and a scroll speed into materials through shader
 * properties. Apply sets the normal colours and the speed on the background. ApplyWithShadow sets
 * only the shadow colours and leaves the speed to SetSpeedWithShadow. Every public call ignores a
 * null material.
 */
using UnityEngine;

namespace Assets.Game.Scripts.Visual
{
    /// <summary>
    /// The scrolling pattern of a background (the map's or a puzzle's) and the look of the puzzle's shadows on it.
    /// </summary>
    [CreateAssetMenu(fileName = "BackgroundPatternSetup", menuName = "Visual/Background Pattern Setup", order = 1)]
    public class BackgroundPatternSetup : ScriptableObject
    {
        /// <summary>
        /// The property ids are looked up once and shared by all setups. The shader must expose
        /// these names for the values to show.
        /// </summary>
        private static readonly int PatternTextureId = Shader.PropertyToID("_PatternTex");
        private static readonly int BackgroundColorId = Shader.PropertyToID("_BackgroundColor");
        private static readonly int PatternColorId = Shader.PropertyToID("_PatternColor");
        private static readonly int SpeedId = Shader.PropertyToID("_Speed");

        [SerializeField] private Texture2D _pattern;
        [SerializeField] private Color _backgroundColor = Color.white;
        [SerializeField] private Color _patternColor = Color.gray;
        [SerializeField] private Color _shadowBackgroundColor = Color.gray;
        [SerializeField] private Color _shadowPatternColor = Color.black;
        [SerializeField] private float _speedMultiplier = 1f;

        public void Apply(Material background, float speed)
        {
            Apply(background, _backgroundColor, _patternColor);
            SetSpeedWithShadow(background, speed);
        }

        public void ApplyWithShadow(Material shadow)
        {
            Apply(shadow, _shadowBackgroundColor, _shadowPatternColor);
        }

        public void SetSpeedWithShadow(Material material, float speed)
        {
            if (material != null)
            {
                // The given speed is scaled by this asset's multiplier. For example, 0.1 with a
                // multiplier of 2 gives 0.2. A speed of zero, as when movement is off, stays zero
                // whatever the multiplier.
                material.SetFloat(SpeedId, speed * _speedMultiplier);
            }
        }

        private void Apply(Material material, Color backgroundColor, Color patternColor)
        {
            if (material == null)
            {
                return;
            }

            material.SetTexture(PatternTextureId, _pattern);
            material.SetColor(BackgroundColorId, backgroundColor);
            material.SetColor(PatternColorId, patternColor);
        }
    }
}
