/*
 * Spawns pooled copies of puzzle tiles, cherries and jars onto cells, with one GameObjectsPool per
 * configured original tile id. Spawned tiles are kept in _newEntities. When a beat action
 * finishes, the manager adds itself to the critical instances and, one frame later, passes those
 * tiles to GameRules.UpdateState, clears the list, removes itself and raises
 * SpawningNewElementsFinished. Clear stores every pooled object back and drops pending tiles.
 */
#pragma warning disable 0649
using System;
using System.Collections.Generic;
using Assets.Game.Scripts.PuzzleSystem;
using Assets.Utilities.Pool;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.GameLogic
{
    public class SpawnableManager : GlobalBehaviour
    {
        public static event Action SpawningNewElementsFinished;

        /// <summary>
        /// Maps each original tile to the duplicate prefab spawned for it; pools are keyed by the
        /// original's Id.
        /// </summary>
        [SerializeField]
        private SpawnablePair[] _pairs;

        [SerializeField]
        private Cherry _cherry;

        [SerializeField]
        private Jar _jar;

        private SpawnablePuzzleTilePool[] _pools;
        private List<ICellOccupant> _newEntities;

        private GameObjectsPool _cherryPool;
        private GameObjectsPool _jarPool;

        [Serializable]
        private struct SpawnablePair
        {
            public PuzzleTile Original;
            public SpawnablePuzzleTile Duplicate;
        }

        private struct SpawnablePuzzleTilePool
        {
            public long Id;
            public GameObjectsPool Pool;
        }

        /// <summary>
        /// Searches the pools in order for the original's Id and returns null when none matches.
        /// The duplicate takes the original's id and state through its Original setter, receives
        /// the cell, and is activated before being recorded as new.
        /// </summary>
        public PuzzleTile SpawnPuzzleTile(PuzzleTile original, Cell cell)
        {
            var index = 0;
            while (index < _pools.Length && _pools[index].Id != original.Id)
            {
                ++index;
            }

            if (index >= _pools.Length)
            {
                return null;
            }

            var go = _pools[index].Pool.Get();
            var result = go.GetComponent<SpawnablePuzzleTile>();
            result.Original = original;
            result.Cell = cell;
            go.SetActive(true);

            _newEntities.Add(result);
            return result;
        }

        /// <summary>
        /// Cherries and jars are not added to _newEntities, so they do not take part in the delayed
        /// rules update.
        /// </summary>
        public Cherry SpawnCherry(Cell cell)
        {
            var go = _cherryPool.Get();
            var result = go.GetComponent<Cherry>();
            result.Cell = cell;
            go.SetActive(true);
            return result;
        }

        public Jar SpawnJar(Cell cell)
        {
            var go = _jarPool.Get();
            var result = go.GetComponent<Jar>();
            result.Cell = cell;
            go.SetActive(true);
            return result;
        }

        public void Clear()
        {
            for (var i = 0; i < _pools.Length; i++)
            {
                _pools[i].Pool.StoreAll();
            }

            _newEntities.Clear();
            _cherryPool.StoreAll();
            _jarPool.StoreAll();
        }

        /// <summary>
        /// Builds the pools from the inspector pairs before base.Awake runs, with each pool using
        /// this transform.
        /// </summary>
        protected override void Awake()
        {
            _newEntities = new List<ICellOccupant>(8);

            _pools = new SpawnablePuzzleTilePool[_pairs.Length];

            for (var i = 0; i < _pairs.Length; i++)
            {
                _pools[i].Id = _pairs[i].Original.Id;
                _pools[i].Pool = new GameObjectsPool(_pairs[i].Duplicate.gameObject, transform, 8);
            }

            _cherryPool = new GameObjectsPool(_cherry.gameObject, transform, 3);
            _jarPool = new GameObjectsPool(_jar.gameObject, transform, 3);

            base.Awake();
        }

        protected override bool InstanceOfTheSameTypeAssigned(GameplayFrame frame)
        {
            return frame.SpawnableManager != null && frame.SpawnableManager != this;
        }

        private void Start()
        {
            GameplayFrame.BeatBasedActionManager.Finished += BeatBasedActionManagerOnFinished;
        }

        /// <summary>
        /// Nothing happens when no tiles were spawned during the action. If adding to
        /// CriticalInstancesInActionCollection returns false, no update is scheduled.
        /// </summary>
        private void BeatBasedActionManagerOnFinished()
        {
            if (_newEntities.Count == 0)
            {
                return;
            }

            if (!CriticalInstancesInActionCollection.Add(this))
            {
                return;
            }

            this.ExecuteWithDelayByFrameCount(() =>
            {
                this.ExecuteIfTrue(() =>
                    {
                        GameplayFrame.GameRules.UpdateState(_newEntities);
                        _newEntities.Clear();
                        CriticalInstancesInActionCollection.Remove(this);

                        SpawningNewElementsFinished?.Invoke();
                    }, () =>
                    {
                        for (var i = 0; i < _newEntities.Count; i++)
                        {
                            var entity = _newEntities[i];
                            var spawnablePuzzleTile = entity.Behaviour as SpawnablePuzzleTile;
                            var isNull = spawnablePuzzleTile == null;
                            var behaviour = entity.Behaviour;

                            if (behaviour.gameObject.activeInHierarchy == false)
                            {
                                if (isNull ||
                                    (spawnablePuzzleTile.AlreadyCombined == false && spawnablePuzzleTile.AlreadyVaporized == false))
                                {
                                    return false;
                                }
                            }
                        }

                        return true;
                    }
                );
            }, 1);
        }
    }
}
#pragma warning restore 0649
