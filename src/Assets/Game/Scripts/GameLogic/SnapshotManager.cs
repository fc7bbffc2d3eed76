/*
 * Implements undo. Before each beat action starts, it records one SnapshotCollection holding the
 * puzzle manager's snapshot, the cluster manager's snapshot and one from each registered
 * IEntityState; Restore pops the newest collection and applies it. Collections live in a
 * SnapshotStack that reuses a fixed set of objects. A state field keeps operations from
 * overlapping, and _version counts pushed snapshots minus restored or flushed ones. Unloading a
 * puzzle flushes the whole history.
 */
using System;
using System.Collections.Generic;
using Assets.Game.Scripts.Audio;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

#pragma warning disable 0649
namespace Assets.Game.Scripts.GameLogic
{
    /// <summary>
    /// Puzzle game 'take back the move' implementation
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class SnapshotManager : GlobalBehaviour
    {
        /// <summary>
        /// Current operation. Any state other than Idle blocks new operations, except that Flush
        /// may also run during Clearing.
        /// </summary>
        public enum SnapshotManagerState
        {
            Idle,
            Creating,
            Restoring,
            Clearing,
            Flushing
        }

        //Anonymous callbacks
        public event Action BeforeCreating = () => { };

        public event Action Created = () => { };

        public event Action BeforeRestoring = () => { };

        /// <summary>
        /// Passed into each snapshot's Restore so every restored entity is reported. The empty
        /// default handlers let every event here be invoked without a null check.
        /// </summary>
        public event Action<IEntityState> HasChanged = state => { };

        public event Action Restored = () => { };

        public event Action BeforeClearing = () => { };

        public event Action BeforeFlushing = () => { };

        public event Action Cleared = () => { };

        public event Action Flushed = () => { };

        [SerializeField]
        private SoundEffect _snapshotRestoredSoundEffect;

        /// <summary>
        /// Number of SnapshotCollection objects the stack creates up front; _snapshotStackLimit
        /// caps how many are used and is clamped to 1 through this size.
        /// </summary>
        [SerializeField]
        private int _snapshotStackSize = 8192;

        [SerializeField]
        private int _snapshotStackLimit = 8192;

        private SnapshotStack<SnapshotCollection> _snapshots;
        private BeatBasedActionManager _beatBasedActionManager;
        private PlayerInput _playerInput;
        private ClusterManager _clusterManager;
        private PuzzleManager _puzzleManager;
        private GameRules _gameRules;
        private List<IEntityState> _entityStates;
        private SnapshotManagerState _state = SnapshotManagerState.Idle;
        /// <summary>
        /// Incremented by CreateSnapshot, decremented by Restore, and reduced by the snapshot count
        /// on Flush, never below zero.
        /// </summary>
        private int _version;

        public MonoBehaviour Behaviour => this;

        public int MaxPossibleNumberOfSnapshots => _snapshots.MaxReachableLimit;
        public int MaxNumberOfSnapshots => _snapshots.Limit;
        public int SnapshotsCount => _snapshots.Count;
        public int Version => _version;
        /// <summary>
        /// Oldest version Restore can still reach; for example, version 10 with 3 stored snapshots
        /// gives 7.
        /// </summary>
        public int MinRestorableVersion => Mathf.Max(_version - _snapshots.Count, 0);
        public SnapshotManagerState State => _state;

        /// <summary>
        /// Registering the same entity twice is ignored; its snapshot is taken from the next
        /// CreateSnapshot onward.
        /// </summary>
        public void Add(IEntityState entityState)
        {
            if (_entityStates.Contains(entityState))
            {
                return;
            }

            _entityStates.Add(entityState);
        }

        /// <summary>
        /// Adds to the newest collection so that restoring it also applies this snapshot; with no
        /// snapshots it does nothing.
        /// </summary>
        public void AddToLastCollection(IEntityStateSnapshot snapshot)
        {
            if (_snapshots.Count == 0)
            {
                return;
            }

            _snapshots.Peek()?.AnySnapshots.Add(snapshot);
        }

        public void Remove(IEntityState entityState)
        {
            var idx = _entityStates.IndexOf(entityState);
            if (idx == -1)
            {
                return;
            }

            _entityStates.RemoveAt(idx);
        }

        /// <summary>
        /// Does nothing when the stack is empty and only logs a warning while another operation
        /// runs. The popped collection restores the puzzle, then clusters, then the other entities,
        /// in that order.
        /// </summary>
        public void Restore()
        {
            if (_snapshots.Count == 0)
            {
                return;
            }

            if (_state != SnapshotManagerState.Idle)
            {
                Debug.LogWarning($"Can not restoring! (state: {_state})");
                return;
            }

            _state = SnapshotManagerState.Restoring;
            BeforeRestoring();

            _snapshots.Pop().Restore(HasChanged);
            _version--;

            Restored();
            _state = SnapshotManagerState.Idle;

            _snapshotRestoredSoundEffect?.Play();
        }

        /// <summary>
        /// Allowed during Clearing as well as Idle because Clear calls it. Afterwards the previous
        /// state is put back so that Clear can finish and return to Idle itself.
        /// </summary>
        public void Flush()
        {
            var previousState = _state;

            if (_state != SnapshotManagerState.Idle &&
                _state != SnapshotManagerState.Clearing)
            {
                Debug.LogWarning($"Can not flushing! (state: {_state})");
                return;
            }

            _state = SnapshotManagerState.Flushing;
            BeforeFlushing();

            _version -= _snapshots.Count;
            if (_version < 0)
            {
                _version = 0;
            }

            _snapshots.Clear();

            Flushed();
            _state = previousState;
        }

        /// <summary>
        /// Drops all snapshots and also unregisters every entity state, whereas Flush keeps the
        /// registrations.
        /// </summary>
        public void Clear()
        {
            if (_state != SnapshotManagerState.Idle)
            {
                Debug.LogWarning($"Can not clearing! (state: {_state})");
                return;
            }

            _state = SnapshotManagerState.Clearing;
            BeforeClearing();

            Flush();
            _entityStates.Clear();

            Cleared();
            _state = SnapshotManagerState.Idle;
        }

        protected override void Awake()
        {
            base.Awake();

            _snapshots = new SnapshotStack<SnapshotCollection>(_snapshotStackSize, _snapshotStackLimit);
            _entityStates = new List<IEntityState>(32);
        }

        /// <summary>
        /// Reports a conflict when the frame already holds a different SnapshotManager.
        /// </summary>
        protected override bool InstanceOfTheSameTypeAssigned(GameplayFrame frame)
        {
            return frame.SnapshotManager != null && frame.SnapshotManager != this;
        }

        /// <summary>
        /// Links up with the frame's managers. CreateSnapshot then runs on each
        /// BeatBasedActionManager.BeforeStart, so every snapshot captures the state before that
        /// beat's action.
        /// </summary>
        private void Start()
        {
            _beatBasedActionManager = GameplayFrame.BeatBasedActionManager;
            _playerInput = GameplayFrame.PlayerInput;
            _clusterManager = GameplayFrame.ClusterManager;
            _puzzleManager = GameplayFrame.PuzzleManager;
            _gameRules = GameplayFrame.GameRules;

            _puzzleManager.PuzzleUnloaded += PuzzleManagerOnPuzzleUnloaded;
            _beatBasedActionManager.BeforeStart += CreateSnapshot;
        }

        private void PuzzleManagerOnPuzzleUnloaded()
        {
            Flush();
        }

        private void CreateSnapshot()
        {
            if (_state != SnapshotManagerState.Idle)
            {
                Debug.LogWarning($"Can not create snapshot! (state: {_state})");
                return;
            }

            _state = SnapshotManagerState.Creating;
            BeforeCreating();

            // The pushed collection may be a reused object, so the puzzle and cluster snapshots
            // are passed by ref to be filled in place, and stale AnySnapshots entries are removed.
            var item = _snapshots.Push();

            _puzzleManager.EntityState.CreateSnapshot(ref item.PuzzleSnapshot);
            _clusterManager.CreateSnapshot(ref item.ClusterSnapshot);

            if (item.AnySnapshots.Count > 0)
            {
                item.AnySnapshots.Clear();
            }

            for (var index = 0; index < _entityStates.Count; index++)
            {
                // An entity may leave the snapshot null to sit out this step; such entities are
                // skipped.
                IEntityStateSnapshot snapshot = null;
                _entityStates[index].CreateSnapshot(ref snapshot);

                if (snapshot == null)
                {
                    continue;
                }

                item.AnySnapshots.Add(snapshot);
            }

            _version++;

            Created();
            _state = SnapshotManagerState.Idle;
        }

        /// <summary>
        /// One undo step; Clear empties and releases its parts so the stack can reuse the object.
        /// </summary>
        private class SnapshotCollection : IEntityStateSnapshot
        {
            public IEntityStateSnapshot ClusterSnapshot;
            public IEntityStateSnapshot PuzzleSnapshot;
            public List<IEntityStateSnapshot> AnySnapshots = new List<IEntityStateSnapshot>();

            public void Clear()
            {
                ClusterSnapshot?.Clear();
                PuzzleSnapshot?.Clear();

                if (AnySnapshots.Count > 0)
                {
                    for (var index = 0; index < AnySnapshots.Count; index++)
                    {
                        AnySnapshots[index].Clear();
                    }

                    AnySnapshots.Clear();
                }
            }

            public void Restore(Action<IEntityState> hasChanged)
            {
                PuzzleSnapshot?.Restore(hasChanged);
                ClusterSnapshot?.Restore(hasChanged);

                if (AnySnapshots.Count > 0)
                {
                    for (var index = 0; index < AnySnapshots.Count; index++)
                    {
                        AnySnapshots[index].Restore(hasChanged);
                    }
                }
            }
        }
    }
}
#pragma warning restore 0649
