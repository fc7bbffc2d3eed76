/*
 * Serves as the central lookup for the gameplay managers in a scene. Each manager is assigned in
 * the inspector and exposed read-only, and a static Instance finds the single frame when first
 * asked for it.
 */
using Assets.Game.Scripts.Data;
using Assets.Game.Scripts.PuzzleSystem;
using Assets.Game.Scripts.Visual.UI;
using UnityEngine;


namespace Assets.Game.Scripts.GameLogic
{
    [DisallowMultipleComponent]
    public sealed class GameplayFrame : MonoBehaviour
    {
        #region Fields
        private static GameplayFrame _gameplayFrame;

        [SerializeField]
        private BeatBasedActionManager _beatBasedActionManager;
        [SerializeField]
        private ClusterManager _clusterManager;
        [SerializeField]
        private GameRules _gameRules;
        [SerializeField]
        private PuzzleTilesController _puzzleTilesController;
        [SerializeField]
        private Player _player;
        [SerializeField]
        private PlayerInput _playerInput;
        [SerializeField]
        private PuzzleManager _puzzleManager;
        [SerializeField]
        private PuzzleMap _puzzleMap;
        [SerializeField]
        private SnapshotManager _snapshotManager;
        [SerializeField]
        private SpawnableManager _spawnableManager;

        #endregion
        
        #region Properties
        public BeatBasedActionManager BeatBasedActionManager => _beatBasedActionManager;
        public ClusterManager ClusterManager => _clusterManager;
        public GameRules GameRules => _gameRules;
        public PuzzleTilesController PuzzleTilesController => _puzzleTilesController;
        public Player Player => _player;
        public PlayerInput PlayerInput => _playerInput;
        public PuzzleManager PuzzleManager => _puzzleManager;
        public PuzzleMap PuzzleMap => _puzzleMap;
        public SnapshotManager SnapshotManager => _snapshotManager;
        public SpawnableManager SpawnableManager => _spawnableManager;
        /// <summary>
        /// Caches the frame found by FindObjectOfType. Because Unity's `!=` treats a destroyed
        /// object as null, a destroyed frame causes a new search, and the result is null when the
        /// scene has no frame.
        /// </summary>
        public static GameplayFrame Instance => _gameplayFrame != null ? _gameplayFrame : (_gameplayFrame = FindObjectOfType<GameplayFrame>());
        
        #endregion
    }
}
