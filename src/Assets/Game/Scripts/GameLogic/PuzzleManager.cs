/*
 * Loads one puzzle prefab at a time from the puzzle collection through Addressables, by id or by
 * index, and tears it down again. Load stores the path and id, sets Loading, raises
 * BeforeLoadPuzzle and starts a coroutine. That coroutine waits a frame, initialises Addressables
 * if needed, instantiates the prefab and waits until the puzzle reports ready. It then sets Ready,
 * raises PuzzleLoaded and invokes the optional callback. Unload cancels a pending load, raises
 * BeforeUnloadPuzzle, destroys the instance, releases its handle and raises PuzzleUnloaded.
 */
using System;
using System.Collections;
using Assets.Game.Scripts.PuzzleSystem;
using Assets.Game.Scripts.Utilities;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Assets.Game.Scripts.GameLogic
{
    /// <summary>
    /// Loads the puzzle prefabs of the puzzle collection (Addressables) and unloads them.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class PuzzleManager : GlobalBehaviour
    {
        public enum PuzzlePlayableState
        {
            Undefined,
            Loading,
            Ready
        }

        #region Fields

        private Puzzle _puzzle;
        private AsyncOperationHandle<GameObject> _handle;
        private Coroutine _loading;
        private string _assetPath;
        private long _currentPuzzleId;
        private PuzzlePlayableState _playableState;

        #endregion

        #region Events

        /// <summary>
        /// Each event starts with an empty handler, so it can be raised without a null check.
        /// </summary>
        public event Action BeforeLoadPuzzle = () => { };
        public event Action<Puzzle> PuzzleLoaded = puzzle => { };
        public event Action<Puzzle> BeforeUnloadPuzzle = puzzle => { };
        public event Action PuzzleUnloaded = () => { };

        #endregion

        #region Properties

        public long CurrentPuzzleId => _currentPuzzleId;
        public PuzzlePlayableState PlayableState => _playableState;
        /// <summary>
        /// All three accessors return null until the prefab has been instantiated, and again after
        /// Unload.
        /// </summary>
        public IGridAccessor GridAccessor => _puzzle;
        public IEntityState EntityState => _puzzle;
        public ICellPropertiesAccessor CellPropertiesAccessor => _puzzle;

        #endregion

        #region Methods

        public void Load(long id)
        {
            Load(GameSettings.PuzzleCollection.AssetPathById(id), id, null);
        }

        public void Load(uint idx)
        {
            // Passes id 0 so that LoadPuzzle takes the id from the loaded puzzle itself.
            Load(GameSettings.PuzzleCollection.AssetPathByIdx(idx), 0L, null);
        }

        public void Reload(Action onDone)
        {
            // Reuses the current path and id, so a puzzle first loaded by index keeps the id that
            // was read from it.
            var assetPath = _assetPath;
            var id = _currentPuzzleId;
            Unload();
            Load(assetPath, id, onDone);
        }

        public void Unload()
        {
            if (_loading != null)
            {
                StopCoroutine(_loading);
                _loading = null;
                // A cancelled load releases the handle here only if no puzzle was taken from it;
                // otherwise the release further down covers it.
                if (_puzzle == null && _handle.IsValid())
                    Addressables.Release(_handle);
            }

            _playableState = PuzzlePlayableState.Undefined;
            var puzzle = _puzzle;
            if (puzzle == null)
                return;

            BeforeUnloadPuzzle(puzzle);
            _puzzle = null;
            Destroy(puzzle.gameObject);
            Addressables.Release(_handle);
            PuzzleUnloaded();
        }

        protected override bool InstanceOfTheSameTypeAssigned(GameplayFrame frame) =>
            frame.PuzzleManager != null && frame.PuzzleManager != this;

        private void Load(string assetPath, long id, Action onLoaded)
        {
            if (string.IsNullOrEmpty(assetPath))
            {
                Debug.LogError($"No puzzle asset for {id}!");
                return;
            }

            // Any current or pending puzzle is unloaded first, so a new load never runs alongside
            // the old one.
            if (_puzzle != null || _loading != null)
                Unload();

            _assetPath = assetPath;
            _currentPuzzleId = id;
            _playableState = PuzzlePlayableState.Loading;
            BeforeLoadPuzzle();
            _loading = StartCoroutine(LoadPuzzle(onLoaded));
        }

        private IEnumerator LoadPuzzle(Action onLoaded)
        {
            // Let a puzzle unloaded in this frame go first.
            yield return null;

            // Initialisation is retried after a failure; the wait below ends on any state other
            // than Initializing, including Failed.
            if (AddressablesInitHandle.State == AddressablesInitHandle.States.Undefined ||
                AddressablesInitHandle.State == AddressablesInitHandle.States.Failed)
                AddressablesInitHandle.Init();
            yield return new WaitUntil(() => AddressablesInitHandle.State != AddressablesInitHandle.States.Initializing);

            _handle = Addressables.InstantiateAsync(_assetPath);
            yield return new WaitUntil(() => _handle.IsDone);

            // A failed operation and a prefab without a Puzzle component both count as a failure:
            // the state returns to Undefined and no event is raised.
            _puzzle = _handle.Status == AsyncOperationStatus.Succeeded ? _handle.Result.GetComponent<Puzzle>() : null;
            if (_puzzle == null)
            {
                Debug.LogError($"Puzzle {_assetPath} could not be loaded!");
                _playableState = PuzzlePlayableState.Undefined;
                _loading = null;
                yield break;
            }

            // Id 0 means the puzzle was loaded by index, so the id is taken from the puzzle.
            if (_currentPuzzleId == 0L)
                _currentPuzzleId = _puzzle.Id;

            yield return new WaitUntil(() => _puzzle.IsReady);

            // Cleared before the events so that a handler calling Load or Unload does not stop
            // this coroutine.
            _loading = null;
            _playableState = PuzzlePlayableState.Ready;
            PuzzleLoaded(_puzzle);
            onLoaded?.Invoke();
        }

        #endregion
    }
}
