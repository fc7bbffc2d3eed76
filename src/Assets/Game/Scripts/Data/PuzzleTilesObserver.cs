/*
 * Keeps a tile count for each registered id in the loaded puzzle and raises Changed with each id
 * and its count whenever the grid may have changed. Callers register ids with AddIdToObserve. The
 * counts are refreshed through the puzzle's Count call on puzzle load, snapshot restore, the end
 * of deco states and the end of spawning, and the list is cleared when the puzzle unloads. The
 * component is a singleton created on first access, and its Init needs GameplayFrame.Instance to
 * exist.
 */
using System;
using System.Collections.Generic;
using Assets.Game.Scripts.GameLogic;
using Assets.Game.Scripts.PuzzleSystem;
using UnityEngine;

namespace Assets.Game.Scripts.Data
{
    [DisallowMultipleComponent]
    public class PuzzleTilesObserver : MonoBehaviour
    {
        public event Action<long, int> Changed;

        /// <summary>
        /// Returns null once the application is quitting; otherwise finds or creates the component
        /// and runs Init on it.
        /// </summary>
        public static PuzzleTilesObserver Instance
        {
            get
            {
                if (_quitting)
                {
                    return null;
                }
                
                if (_instance != null)
                {
                    return _instance;
                }
                
                var obj = FindObjectOfType<PuzzleTilesObserver>() ?? new GameObject(nameof(PuzzleTilesObserver)).AddComponent<PuzzleTilesObserver>();
                return (_instance ??= obj)
                    .Init();

            }
        }


        /// <summary>
        /// Duplicate ids are ignored; unloading a puzzle drops all registered ids, so they must be
        /// added again.
        /// </summary>
        public void AddIdToObserve(long id)
        {
            for (int i = 0; i < _idCounts.Count; ++i)
            {
                if (_idCounts[i].Id == id)
                {
                    return;
                }
            }
            
            _idCounts.Add(new IdCountPair(id));
        }

        /// <summary>
        /// Returns -1 when the id isn't tracked or the list is empty or missing, so -1 means
        /// unknown and differs from a count of zero.
        /// </summary>
        public int GetCount(long id)
        {
            if (_idCounts == null || _idCounts.Count == 0)
            {
                return -1;
            }
            
            for (int i = 0; i < _idCounts.Count; ++i)
            {
                if (_idCounts[i].Id == id)
                {
                    return _idCounts[i].Count;
                }
            }
            
            return -1;
        }


        // Helper Methods:
        // ---------------
        private PuzzleTilesObserver Init()
        {
            if (_initialized)
            {
                return this;
            }
            
            _idCounts = new List<IdCountPair>();
            
            var frame = _frame = GameplayFrame.Instance;
            frame.PuzzleManager.PuzzleLoaded += PuzzleManagerOnPuzzleLoaded;
            frame.PuzzleManager.PuzzleUnloaded += PuzzleManagerOnPuzzleUnloaded;
            
            frame.SnapshotManager.Restored += UpdateList;
            frame.BeatBasedActionManager.FinishDecoStates += UpdateList;
            SpawnableManager.SpawningNewElementsFinished += UpdateList;

            _initialized = true;

            return this;
        }

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
            
            Init();
        }

        private void OnApplicationQuit()
        {
            _quitting = true;
        }

        private void OnDestroy()
        {
            if (_quitting)
            {
                return;
            }
            
            if (_instance == this)
            {
                _instance = null;
            }

            // Unsubscribes only if Init ran, since _frame is set only there.
            if (_initialized)
            {
                _frame.PuzzleManager.PuzzleLoaded -= PuzzleManagerOnPuzzleLoaded;
                _frame.PuzzleManager.PuzzleUnloaded -= PuzzleManagerOnPuzzleUnloaded;
                _frame.SnapshotManager.Restored -= UpdateList;
                _frame.BeatBasedActionManager.FinishDecoStates -= UpdateList;
                SpawnableManager.SpawningNewElementsFinished -= UpdateList;
            }
        }
        
        private void PuzzleManagerOnPuzzleLoaded(Puzzle puzzle)
        {
            // The puzzle is kept as an IGridAccessor so that later events can count again without
            // a reload.
            _gridAccessor = puzzle;
            UpdateList();
        }

        private void PuzzleManagerOnPuzzleUnloaded()
        {
            _gridAccessor = null;
            _idCounts.Clear();
        }

        private void UpdateList()
        {
            // Events that arrive while no puzzle is loaded are ignored.
            if (_gridAccessor == null)
            {
                return;
            }
            
            // Passes the tracked pairs to the grid accessor's Count for PuzzleTile; Changed then
            // reports each pair as it stands afterwards, one event per tracked id.
            _gridAccessor.Count<PuzzleTile>(_idCounts);

            for (int i = 0; i < _idCounts.Count; ++i)
            {
                Changed?.Invoke(_idCounts[i].Id, _idCounts[i].Count);
            }
        }
        
        
        // Data Members:
        // -------------
        private static PuzzleTilesObserver _instance;
        private static bool _quitting;

        private GameplayFrame _frame;
        private IGridAccessor _gridAccessor;
        private List<IdCountPair> _idCounts;
        
        private bool _initialized;
    }
}
