/*
 * Hands out pooled copies of one prefab and keeps them in step with snapshot versions, so that an
 * undo can bring objects back or take them away again. Each object carries a hidden Storable
 * component and sits in exactly one of three lists: `_stored` (free to reuse), `_inUse` (handed
 * out) or `_inactive` (returned but still restorable). Objects move between the lists through
 * `Get`, through `Store` on the component, and through the snapshot manager's Created, Restored
 * and Flushed events. `Start` must run before `Get`, because it subscribes to those events and
 * builds the lists.
 */
using System;
using System.Collections.Generic;
using Assets.Game.Scripts.GameLogic;
using UnityEngine;

namespace Assets.Game.Scripts.Utilities
{
    [DisallowMultipleComponent]
    public sealed class UndoableGameObjectsPool : MonoBehaviour
    {
        [SerializeField]
        private int _initialCount = 10;
        [SerializeField]
        private GameObject _prefab;

        /// <summary>
        /// Objects free for `Get`; they are taken from the end, so the most recently freed object
        /// is reused first.
        /// </summary>
        private List<Storable> _stored;
        /// <summary>
        /// Objects returned through `Store`, kept in the order they were returned, which
        /// `SnapshotManagerOnCreated` relies on to stop at the first restorable entry.
        /// </summary>
        private List<Storable> _inactive;
        /// <summary>
        /// Objects handed out, ordered by `ActivatedVersion`; `RestoreStoredStates` walks it from
        /// the end and stops at the first older entry.
        /// </summary>
        private List<Storable> _inUse;

        private SnapshotManager _snapshotManager;
        private int _minRestorableVersion;
        /// <summary>
        /// Suffix given to each new object's name, so every object made by this pool gets a
        /// distinct name.
        /// </summary>
        private int _idCounter;

        public GameObject Get(bool active = true)
        {
            GameObject go;
            Storable storable;
            // When `_stored` is empty the pool grows instead of failing, so `Get` never returns
            // null.
            if (_stored.Count > 0)
            {
                int idx = _stored.Count - 1;
                storable = _stored[idx];
                _stored.RemoveAt(idx);
                go = storable.gameObject;
            }
            else
            {
                go = Instantiate(_prefab);

                go.transform.SetParent(transform);
                // The instance name ends in "(Clone)", so for example "Prefab(Clone)" becomes
                // "Prefab(7)" when the counter is 7.
                go.name = go.name.Replace("Clone", _idCounter.ToString());

                storable = go.AddComponent<Storable>();
                storable.hideFlags = HideFlags.HideInInspector;
                storable.Pool = this;
                
                storable.UpdatePoolableGameObjectInterfaces();
                _idCounter++;
            }

            // Init runs on every hand-out, including reused objects whose components were
            // deinitialised when they went back to `_stored`.
            for (int i = 0; i < storable.PoolableGameObjects.Length; i++)
            {
                storable.PoolableGameObjects[i].Init(storable);
            }

            // Records the version at which the object was handed out; a later restore to an older
            // version sends it back to `_stored`.
            storable.ActivatedVersion = _snapshotManager.Version;
            storable.State = StorableStates.InUse;
            _inUse.Add(storable);

            go.SetActive(active);
            return go;
        }

        private void Start()
        {
            _snapshotManager = GameplayFrame.Instance.SnapshotManager;
            _snapshotManager.Flushed += ManagerOnFlushed;
            _snapshotManager.Created += SnapshotManagerOnCreated;
            _snapshotManager.Restored += SnapshotManagerOnRestored;

            _minRestorableVersion = _snapshotManager.MinRestorableVersion;
            // Each restorable snapshot may hold its own set of inactive objects, so the pool
            // pre-creates enough for all of them plus the live state; for example 10 * (3 + 1) =
            // 40 objects when 3 snapshots are possible.
            int capacityFactor = _snapshotManager.MaxPossibleNumberOfSnapshots + 1;

            _stored = new List<Storable>(_initialCount * capacityFactor);
            _inactive = new List<Storable>(_initialCount * capacityFactor);
            _inUse = new List<Storable>(_initialCount);

            for (int i = 0; i < _stored.Capacity; i++)
            {
                GameObject go = Instantiate(_prefab);

                go.transform.SetParent(transform);
                go.name = go.name.Replace("Clone", _idCounter.ToString());
                go.SetActive(false);

                Storable storable = go.AddComponent<Storable>();
                storable.hideFlags = HideFlags.HideInInspector;
                storable.Pool = this;

                storable.UpdatePoolableGameObjectInterfaces();
                _stored.Add(storable);
                _idCounter++;
            }
        }

        /// <summary>
        /// A flush leaves nothing to restore, so every inactive object is deinitialised and becomes
        /// reusable.
        /// </summary>
        private void ManagerOnFlushed()
        {
            if (_inactive.Count == 0)
            {
                return;
            }

            for (int i = 0; i < _inactive.Count; i++)
            {
                for (int j = 0; j < _inactive[i].PoolableGameObjects.Length; j++)
                {
                    _inactive[i].PoolableGameObjects[j].Deinit();
                }

                _inactive[i].State = StorableStates.Stored;
                _inactive[i].ActivatedVersion = -1;
                _inactive[i].SuspendedVersion = -1;
            }

            _stored.AddRange(_inactive);
            _inactive.Clear();
        }

        private void SnapshotManagerOnCreated()
        {
            int minRestorableVersion = _snapshotManager.MinRestorableVersion;
            // If the oldest restorable version has not moved, no inactive object has lost its
            // chance of being restored.
            if (_minRestorableVersion == minRestorableVersion)
            {
                return;
            }

            int idx = 0;
            while (idx < _inactive.Count)
            {
                Storable storable = _inactive[idx];
                // Objects suspended at or before the new oldest restorable version can no longer
                // come back; for example, with a minimum of 5 and suspended versions [3, 5, 7],
                // the first two are recycled and the loop stops at 7.
                if (storable.SuspendedVersion > minRestorableVersion)
                {
                    break;
                }

                if (storable.PoolableGameObjects.Length > 0)
                {
                    for (int i = 0; i < storable.PoolableGameObjects.Length; i++)
                    {
                        storable.PoolableGameObjects[i].Deinit();
                    }
                }

                storable.State = StorableStates.Stored;
                storable.ActivatedVersion = -1;
                storable.SuspendedVersion = -1;

                _stored.Add(storable);
                idx++;
            }

            if (idx > 0)
            {
                _inactive.RemoveRange(0, idx);
            }

            _minRestorableVersion = minRestorableVersion;
        }

        private void SnapshotManagerOnRestored()
        {
            int activeVersion = _snapshotManager.Version;
            // Reactivation runs first, so an object that was both handed out and returned after
            // the target version is put back into `_inUse` and then sent on to `_stored` by the
            // second step.
            RestoreInUseStates(activeVersion);
            RestoreStoredStates(activeVersion);
        }

        private void RestoreStoredStates(int activeVersion)
        {
            if (_inUse.Count == 0)
            {
                return;
            }

            int start = _inUse.Count - 1;
            int idx = start;
            while (idx > -1)
            {
                Storable storable = _inUse[idx];
                // For example, restoring version 4 with activated versions [1, 3, 6, 8] recycles 8
                // and 6, stops at 3, and then removes two entries starting at index 2.
                if (storable.ActivatedVersion <= activeVersion)
                {
                    break;
                }

                storable.State = StorableStates.Stored;
                storable.ActivatedVersion = -1;
                storable.gameObject.SetActive(false);

                _stored.Add(storable);
                idx--;
            }

            if (idx < start)
            {
                _inUse.RemoveRange(idx + 1, start - idx);
            }
        }

        private void RestoreInUseStates(int activeVersion)
        {
            if (_inactive.Count == 0)
            {
                return;
            }

            int start = _inactive.Count - 1;
            int idx = start;
            while (idx > -1)
            {
                Storable storable = _inactive[idx];
                // For example, restoring version 4 with suspended versions [2, 5, 9] reactivates 9
                // and then 5, stops at 2, and then removes two entries starting at index 1.
                if (storable.SuspendedVersion <= activeVersion)
                {
                    break;
                }

                storable.State = StorableStates.InUse;
                storable.SuspendedVersion = -1;
                storable.gameObject.SetActive(true);

                int i = 0;
                // Linear search for the first entry activated later, which keeps `_inUse` sorted
                // by `ActivatedVersion` for `RestoreStoredStates`.
                while (i < _inUse.Count && _inUse[i].ActivatedVersion < storable.ActivatedVersion)
                {
                    i++;
                }

                if (i == _inUse.Count)
                {
                    _inUse.Add(storable);
                }
                else
                {
                    _inUse.Insert(i, storable);
                }

                idx--;
            }
            
            if (idx < start)
            {
                _inactive.RemoveRange(idx + 1, start - idx);
            }
        }

        private void Store(Storable storable)
        {
            // Only objects in use can be returned, so a second `Store` call on the same object
            // does nothing.
            if (storable.State != StorableStates.InUse)
            {
                return;
            }

            storable.State = StorableStates.Inactive;
            storable.SuspendedVersion = _snapshotManager.Version;
            storable.gameObject.SetActive(false);

            _inUse.Remove(storable);
            _inactive.Add(storable);
        }

        /// <summary>
        /// Called from a destroyed object's component, so the pool stops tracking it in whichever
        /// list its state points to.
        /// </summary>
        private void Destroyed(Storable storable)
        {
            switch (storable.State)
            {
                case StorableStates.Stored:
                    _stored.Remove(storable);
                    break;
                case StorableStates.Inactive:
                    _inactive.Remove(storable);
                    break;
                case StorableStates.InUse:
                    _inUse.Remove(storable);
                    break;
            }
        }

        /// <summary>
        /// Hidden component added to every pooled object; it links the object back to its pool and
        /// to the object's own IPoolableGameObject components.
        /// </summary>
        private class Storable : MonoBehaviour, IStorable
        {
            private StorableStates _state;

            [HideInInspector]
            public UndoableGameObjectsPool Pool;
            [HideInInspector]
            public IPoolableGameObject[] PoolableGameObjects;

            [HideInInspector]
            public int ActivatedVersion = -1;
            [HideInInspector]
            public int SuspendedVersion = -1;
            public StorableStates State
            {
                get => _state;
                // Every state change is forwarded to the object's poolable components together
                // with the previous state, so `PoolableGameObjects` must be filled before the
                // first assignment.
                set
                {
                    StorableStates oldState = _state;
                    _state = value;

                    for (int i = 0; i < PoolableGameObjects.Length; i++)
                    {
                        PoolableGameObjects[i].StateChanged(oldState);
                    }
                }
            }

            private bool _quitting;
            
            public void UpdatePoolableGameObjectInterfaces()
            {
                PoolableGameObjects = gameObject.GetComponents<IPoolableGameObject>();
            }

            public void Store()
            {
                Pool.Store(this);
            }

            private void OnApplicationQuit()
            {
                _quitting = true;
            }

            private void OnDestroy()
            {
                // During application quit the pool itself may be torn down, so bookkeeping is
                // skipped.
                if (_quitting)
                {
                    return;
                }
                
                Pool.Destroyed(this);
            }
        }

        /// <summary>
        /// `Inactive` means returned but still restorable by an undo; `Stored` means free for
        /// `Get`.
        /// </summary>
        public enum StorableStates
        {
            Stored,
            Inactive,
            InUse,
        }

        public interface IPoolableGameObject
        {
            void Init(IStorable storable);
            void Deinit();
            void StateChanged(StorableStates previousState);
        }

        public interface IStorable
        {
            StorableStates State { get; }
            void Store();
        }
    }
}
