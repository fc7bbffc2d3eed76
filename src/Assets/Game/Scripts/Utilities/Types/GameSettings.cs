/*
 * Gives static access to a settings asset loaded from Resources, including puzzle data and a wind
 * strength that depends on the platform.
 */
using UnityEngine;
using Assets.Game.Scripts.PuzzleSystem;

namespace Assets.Game.Scripts.Utilities
{
    [System.Serializable]
    public class GameSettings : ScriptableObject
    {
        #region Fields

        private const string GameSettingsResourcePath = "Settings/GameSettings";
        private const string GameSettingsAssetPath = "Assets/Resources/Settings/GameSettings.asset";
        [SerializeField] private PuzzleCollection _puzzleCollection;
        [SerializeField] private PuzzlesSetup _puzzlesSetup;
        [SerializeField] private WindStrength _windStrength;
        [SerializeField] private bool _useDecibelUnitForAudio;
        private static GameSettings _gameSettings;

        #endregion


        #region Properties

        private static GameSettings Settings
        {
            get
            {
                // Loads only in play mode and keeps the loaded asset. Outside play mode, or while
                // the asset is not found, Settings is null and the getters return null or 0. A
                // missing asset is looked up again on each access.
                if (_gameSettings == null && Application.isPlaying)
                {
                    _gameSettings = Resources.Load<GameSettings>(GameSettingsResourcePath);
                }
                return _gameSettings;
            }
        }

        public static PuzzleCollection PuzzleCollection => Settings == null ? null : Settings._puzzleCollection;

        public static PuzzlesSetup PuzzlesSetup => Settings == null ? null : Settings._puzzlesSetup;

        public static float WindStrength
        {
            get
            {
                if (Settings == null)
                {
                    return 0;
                }
                // Mobile platforms read the Mobile value of the wind setting, and all others read
                // the Desktop value.
                return Application.isMobilePlatform ? Settings._windStrength.Mobile : Settings._windStrength.Desktop;
            }
        }

        #endregion
    }
}
