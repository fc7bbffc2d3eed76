/*
 * Keeps glue links between pairs of clusterable entities and maps each connected group onto a
 * pooled Cluster object. Build adds one link and merges the two clusters immediately. Remove drops
 * an entity's links and detaches only that entity. UpdateAllSuperCluster rebuilds every cluster
 * from scratch: it finds connected groups over the links and over grid neighbours sharing a
 * ClusterId, and reuses live clusters where possible. Cluster objects are taken from and returned
 * to a pool. Start hooks the puzzle manager so everything is released before a load or unload and
 * rebuilt after a load. Snapshots copy the links and multi-member clusters so a restore can replay
 * them.
 */
using System;
using System.Collections.Generic;
using Assets.Game.Scripts.PuzzleSystem;
using UnityEngine;

namespace Assets.Game.Scripts.GameLogic
{
    /// <summary>
    /// Owns the clusters: entities glued together by sticky blocks, and neighbours sharing a ClusterId, form one
    /// (super) cluster that moves as a whole.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class ClusterManager : GlobalBehaviour, IEntityState
    {
        #region Fields

        /// <summary>
        /// Undirected glue pairs: HasLink checks both orders of A and B.
        /// </summary>
        private readonly List<Link> _links = new List<Link>(32);
        /// <summary>
        /// Clusters currently in use. Released ones move to _pool.
        /// </summary>
        private readonly List<Cluster> _clusters = new List<Cluster>(8);
        private readonly List<Cluster> _pool = new List<Cluster>(8);
        /// <summary>
        /// Clusters already given to a group during the current rebuild, so two groups never share
        /// one cluster.
        /// </summary>
        private readonly List<Cluster> _claimed = new List<Cluster>(8);
        /// <summary>
        /// Scratch collections reused across calls. Their contents are only meaningful during a
        /// single call.
        /// </summary>
        private readonly List<IClusterable> _candidates = new List<IClusterable>(32);
        private readonly List<IClusterable> _component = new List<IClusterable>(32);
        private readonly List<IClusterable> _buffer = new List<IClusterable>(32);
        /// <summary>
        /// One-element list that passes a single entity to Cluster.Remove, which takes a list.
        /// </summary>
        private readonly List<IClusterable> _single = new List<IClusterable>(1) { null };
        private readonly HashSet<IClusterable> _visited = new HashSet<IClusterable>();

        private Puzzle _puzzle;

        #endregion

        #region Events

        public event Action AllSuperClustersUpdated = () => { };

        #endregion

        #region Methods

        /// <summary>
        /// Glues two active neighbours (at least one of them sticky) and merges their clusters; a block vaporized
        /// in this beat may still be called to build.
        /// </summary>
        public void Build(IClusterable source, bool sourceSticky, IClusterable other, bool otherSticky)
        {
            // Rejects self-links, pairs where neither side is sticky, duplicate links and inactive
            // entities.
            if (source == other || !sourceSticky && !otherSticky || HasLink(source, other) || !IsActive(source) || !IsActive(other))
            {
                return;
            }

            _links.Add(new Link { A = source, B = other });
            // Prefers source's cluster, then other's, otherwise a pooled one. Example: source in X
            // with 3 members and other in Y with 2: Join moves Y's 2 into X and releases Y,
            // leaving X with 5.
            var cluster = source.Cluster ?? other.Cluster ?? TakeCluster();
            Join(cluster, source);
            Join(cluster, other);
        }

        /// <summary>
        /// Takes the entity out of its cluster and unglues it; true if the super clusters must be updated.
        /// </summary>
        public bool Remove(IClusterable clusterable)
        {
            // Being in a cluster already counts as a change, even when the entity has no links.
            var changed = clusterable.Cluster != null;
            for (var i = _links.Count - 1; i >= 0; i--)
            {
                if (_links[i].A == clusterable || _links[i].B == clusterable)
                {
                    _links.RemoveAt(i);
                    changed = true;
                }
            }

            // Only this entity leaves its cluster. Splitting the remaining members needs
            // UpdateAllSuperCluster, which is what a true result asks for.
            Detach(clusterable);
            return changed;
        }

        /// <summary>
        /// Rebuilds every cluster from the glue and the ClusterIds of the active entities (a cluster may split).
        /// </summary>
        public void UpdateAllSuperCluster()
        {
            _candidates.Clear();
            _visited.Clear();
            _claimed.Clear();

            // Links touching an inactive entity are deleted for good here. The backward loop keeps
            // indices valid across RemoveAt.
            for (var i = _links.Count - 1; i >= 0; i--)
            {
                if (!IsActive(_links[i].A) || !IsActive(_links[i].B))
                {
                    _links.RemoveAt(i);
                    continue;
                }

                _candidates.Add(_links[i].A);
                _candidates.Add(_links[i].B);
            }

            // Entities with a non-zero ClusterId become candidates even without glue. A ClusterId
            // of 0 means no id.
            if (_puzzle != null)
            {
                var occupants = _puzzle.CellOccupants;
                for (var i = 0; i < occupants.Count; i++)
                {
                    if (occupants[i] is IClusterable { ClusterId: not 0 } clusterable && IsActive(clusterable))
                    {
                        _candidates.Add(clusterable);
                    }
                }
            }

            // The candidate list may hold duplicates. Visited entities are skipped, so each group
            // is processed once.
            for (var i = 0; i < _candidates.Count; i++)
            {
                if (_visited.Contains(_candidates[i]))
                {
                    continue;
                }

                CollectComponent(_candidates[i]);
                // A lone candidate, such as an id holder with no matching neighbour, ends up in no
                // cluster.
                if (_component.Count > 1)
                {
                    Assign(_component);
                }
                else
                {
                    Detach(_component[0]);
                }
            }

            // Clusters no group claimed in this pass are emptied and pooled, which also drops any
            // members still in them.
            for (var i = _clusters.Count - 1; i >= 0; i--)
            {
                if (!_claimed.Contains(_clusters[i]))
                {
                    Release(_clusters[i]);
                }
            }

            _candidates.Clear();
            _component.Clear();
            _visited.Clear();
            // Raised after every rebuild, including the one that follows a puzzle load.
            AllSuperClustersUpdated();
        }

        public void CreateSnapshot(ref IEntityStateSnapshot snapshot)
        {
            // A snapshot object of the right type is reused; otherwise a new one replaces it.
            if (snapshot is not ClusterManagerSnapshot cache)
            {
                snapshot = cache = new ClusterManagerSnapshot();
            }

            cache.Clear();
            cache.Manager = this;
            cache.Links.AddRange(_links);
            for (var i = 0; i < _clusters.Count; i++)
            {
                // Only clusters of two or more are stored, each as its own copied member list.
                if (_clusters[i].EntitiesCount > 1)
                {
                    cache.Clusters.Add(new List<IClusterable>(_clusters[i].Entities));
                }
            }
        }

        protected override bool InstanceOfTheSameTypeAssigned(GameplayFrame frame)
        {
            // True when the frame already holds a different ClusterManager.
            return frame.ClusterManager != null && frame.ClusterManager != this;
        }

        private void Start()
        {
            // Clusters follow the puzzle manager's events from their construction on: create a few before any puzzle.
            for (var i = 0; i < 8; i++)
            {
                _pool.Add(new Cluster());
            }

            var puzzleManager = GameplayFrame.PuzzleManager;
            // Releasing before a load means a new puzzle starts with no clusters and no links.
            puzzleManager.BeforeLoadPuzzle += ReleaseAll;
            puzzleManager.PuzzleLoaded += PuzzleManagerOnPuzzleLoaded;
            puzzleManager.BeforeUnloadPuzzle += PuzzleManagerOnBeforeUnloadPuzzle;
        }

        #endregion

        #region Implementation

        private void PuzzleManagerOnPuzzleLoaded(Puzzle puzzle)
        {
            _puzzle = puzzle;
            UpdateAllSuperCluster();
        }

        private void PuzzleManagerOnBeforeUnloadPuzzle(Puzzle puzzle)
        {
            ReleaseAll();
            // With _puzzle cleared, later rebuilds skip the ClusterId scan of the occupants.
            _puzzle = null;
        }

        /// <summary>
        /// Breadth-first search that uses _component as the queue: index i advances while Visit
        /// appends. Each dequeued entity scans all links, so the cost is entities times links.
        /// </summary>
        private void CollectComponent(IClusterable start)
        {
            _component.Clear();
            _component.Add(start);
            _visited.Add(start);
            for (var i = 0; i < _component.Count; i++)
            {
                var entity = _component[i];
                for (var j = 0; j < _links.Count; j++)
                {
                    if (_links[j].A == entity)
                    {
                        Visit(_links[j].B);
                    }
                    else if (_links[j].B == entity)
                    {
                        Visit(_links[j].A);
                    }
                }

                var cell = entity.Cell;
                // Links are followed even without an id or cell. Only the grid step needs a
                // non-zero ClusterId and a cell.
                if (entity.ClusterId == 0 || cell == null)
                {
                    continue;
                }

                VisitSameClusterId(entity, cell.Up);
                VisitSameClusterId(entity, cell.Down);
                VisitSameClusterId(entity, cell.Left);
                VisitSameClusterId(entity, cell.Right);
            }
        }

        private void VisitSameClusterId(IClusterable entity, Cell cell)
        {
            // The neighbour must carry exactly the same non-zero ClusterId and be active.
            if (cell?.Occupant is IClusterable neighbour && neighbour.ClusterId == entity.ClusterId && IsActive(neighbour))
            {
                Visit(neighbour);
            }
        }

        private void Visit(IClusterable entity)
        {
            // HashSet.Add returns false for an entity already seen, so each entity is queued at
            // most once.
            if (_visited.Add(entity))
            {
                _component.Add(entity);
            }
        }

        /// <summary>
        /// Makes one cluster hold exactly the given entities, keeping the cluster most of them are in already.
        /// </summary>
        private void Assign(List<IClusterable> entities)
        {
            // The first entity whose cluster is live and not yet claimed decides which cluster the
            // group keeps.
            Cluster cluster = null;
            for (var i = 0; i < entities.Count && cluster == null; i++)
            {
                var current = entities[i].Cluster;
                if (current != null && _clusters.Contains(current) && !_claimed.Contains(current))
                {
                    cluster = current;
                }
            }

            cluster ??= TakeCluster();
            _claimed.Add(cluster);

            var members = cluster.Entities;
            // Members outside the group are dropped first.
            for (var i = members.Count - 1; i >= 0; i--)
            {
                if (!entities.Contains(members[i]))
                {
                    Detach(members[i]);
                }
            }

            for (var i = 0; i < entities.Count; i++)
            {
                // Entities in some other cluster leave it before joining, so each entity belongs
                // to one cluster.
                if (entities[i].Cluster != cluster)
                {
                    Detach(entities[i]);
                    cluster.Add(entities[i]);
                }
            }
        }

        private void Join(Cluster cluster, IClusterable entity)
        {
            var current = entity.Cluster;
            if (current == cluster)
            {
                return;
            }

            if (current == null)
            {
                cluster.Add(entity);
                return;
            }

            // Members are copied out before Release clears the old cluster, then all of them move
            // into the target.
            _buffer.Clear();
            _buffer.AddRange(current.Entities);
            Release(current);
            cluster.AddRange(_buffer);
            _buffer.Clear();
        }

        private void Detach(IClusterable entity)
        {
            var cluster = entity.Cluster;
            if (cluster == null)
            {
                return;
            }

            // The slot is cleared after use, so the reused list keeps no reference to the entity.
            _single[0] = entity;
            cluster.Remove(_single);
            _single[0] = null;
        }

        private Cluster TakeCluster()
        {
            Cluster cluster;
            // Pops from the end of the pool. When the pool is empty a new Cluster is created, so
            // the pool size is not a limit.
            if (_pool.Count > 0)
            {
                cluster = _pool[_pool.Count - 1];
                _pool.RemoveAt(_pool.Count - 1);
            }
            else
            {
                cluster = new Cluster();
            }

            _clusters.Add(cluster);
            return cluster;
        }

        private void Release(Cluster cluster)
        {
            // Cleared before pooling, so a reused cluster starts empty.
            cluster.Clear();
            _clusters.Remove(cluster);
            _pool.Add(cluster);
        }

        private void ReleaseAll()
        {
            for (var i = _clusters.Count - 1; i >= 0; i--)
            {
                Release(_clusters[i]);
            }

            // Links are dropped too, so no glue survives ReleaseAll.
            _links.Clear();
        }

        private void Restore(ClusterManagerSnapshot snapshot)
        {
            // The current state is discarded. Each stored group is then rebuilt into a freshly
            // taken cluster.
            ReleaseAll();
            _links.AddRange(snapshot.Links);
            for (var i = 0; i < snapshot.Clusters.Count; i++)
            {
                TakeCluster().Build(snapshot.Clusters[i]);
            }
        }

        private bool HasLink(IClusterable a, IClusterable b)
        {
            for (var i = 0; i < _links.Count; i++)
            {
                var link = _links[i];
                if (link.A == a && link.B == b || link.A == b && link.B == a)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unity's null check on Behaviour also treats destroyed objects as missing.
        /// </summary>
        private static bool IsActive(IClusterable clusterable)
        {
            return clusterable.Behaviour != null && clusterable.Behaviour.gameObject.activeInHierarchy;
        }

        #endregion

        #region Nested Types

        private struct Link
        {
            public IClusterable A;
            public IClusterable B;
        }

        private class ClusterManagerSnapshot : IEntityStateSnapshot
        {
            public ClusterManager Manager;
            public readonly List<Link> Links = new List<Link>(16);
            public readonly List<List<IClusterable>> Clusters = new List<List<IClusterable>>(8);

            public void Clear()
            {
                Links.Clear();
                Clusters.Clear();
            }

            /// <summary>
            /// Hands the data back to the owning manager, which rebuilds its links and clusters.
            /// </summary>
            public void Restore(Action<IEntityState> hasChanged)
            {
                Manager.Restore(this);
            }
        }

        #endregion
    }
}
