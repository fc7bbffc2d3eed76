using Assets.Game.Scripts.Localization;
using Assets.Game.Scripts.PuzzleSystem;
using UnityEngine;

namespace Assets.Game.Scripts.GameLogic
{
    public class GeneralSetup : MonoBehaviour
    {
        #region Fields

        [Header("Debug")]
        [SerializeField]
        private bool _use60FpsLockInEditor = true;

        [SerializeField]
        private LocalizedSpriteTable _localizedSpriteTable;
        
        [SerializeField]
        private bool _enableLanguageSwitch;
        #endregion

        public static Puzzle PuzzleToDebug => null;
        
        private void Awake()
        {
            Application.targetFrameRate = 30;

            if (_localizedSpriteTable)
            {
                _localizedSpriteTable.Init();
            }
            
#if UNITY_EDITOR
            if (_use60FpsLockInEditor)
            {
                Application.targetFrameRate = 60;
            }
#endif
        }
    }
}
