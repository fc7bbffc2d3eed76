/*
 * Holds the background material and applies a pattern setup to it, remembering the last setup
 * applied; the map's setup is one of them. The movement choice is stored in player prefs and is on
 * by default. Turning it off gives a speed of zero, which is pushed at once to the background and
 * puzzle shadow materials through the active setup.
 */
using UnityEngine;

namespace Assets.Game.Scripts.Visual
{
    /// <summary>
    /// Applies the background pattern of the map or of the loaded puzzle and lets the player stop its movement.
    /// </summary>
    [DisallowMultipleComponent]
    public class BackgroundPatternManager : MonoBehaviour
    {
        private const string BackgroundMovementKey = "BackgroundMovement";

        [SerializeField] private Material _backgroundMaterial;
        [SerializeField] private BackgroundPatternSetup _mapBackgroundPattern;
        [SerializeField] private float _backgroundSpeed = 0.1f;

        private static BackgroundPatternManager _instance;
        private BackgroundPatternSetup _activeSetup;

        /// <summary>
        /// Found by a scene search on first use and then cached. A destroyed instance compares
        /// equal to null, so it is searched for again.
        /// </summary>
        public static BackgroundPatternManager Instance =>
            _instance != null ? _instance : (_instance = FindObjectOfType<BackgroundPatternManager>());

        public Material PuzzleShadowMaterial { get; set; }

        public float BackgroundSpeed => EnableBackgroundMovement ? _backgroundSpeed : 0f;

        public bool EnableBackgroundMovement
        {
            get => PlayerPrefs.GetInt(BackgroundMovementKey, 1) != 0;
            set
            {
                PlayerPrefs.SetInt(BackgroundMovementKey, value ? 1 : 0);
                PlayerPrefs.Save();
                // Before the first Apply there is no setup, so the new choice only shows at the
                // next Apply.
                if (_activeSetup != null)
                {
                    _activeSetup.SetSpeedWithShadow(_backgroundMaterial, BackgroundSpeed);
                    _activeSetup.SetSpeedWithShadow(PuzzleShadowMaterial, BackgroundSpeed);
                }
            }
        }

        public void Apply(BackgroundPatternSetup setup)
        {
            _activeSetup = setup;
            setup.Apply(_backgroundMaterial, BackgroundSpeed);
        }

        public void ApplyMapBackgroundPattern()
        {
            Apply(_mapBackgroundPattern);
        }
    }
}
