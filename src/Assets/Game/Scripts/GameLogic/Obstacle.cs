using System;
using Assets.Game.Scripts.PuzzleSystem;
using UnityEngine;

namespace Assets.Game.Scripts.GameLogic
{
    /// <summary>
    /// Occupant that is no party member: it only moves when glued into a cluster with puzzle tiles.
    /// </summary>
    public abstract class Obstacle : GameplayObject, ICellOccupant, IClusterable
    {
        #region Fields

        [SerializeField] private int _clusterId;

        private Cell _cell;
        private Cluster _cluster;
        private bool _quitting;

        #endregion

        #region Events

        public event Action<IClusterable> Changed = clusterable => { };

        #endregion

        #region Properties

        public MonoBehaviour Behaviour => this;
        public Cluster Cluster => _cluster;
        public int ClusterId => _clusterId;

        public Cell Cell
        {
            get => _cell;
            set => ApplyCell(value);
        }

        /// <summary>
        /// An obstacle moves with the party only while its cluster holds a puzzle tile.
        /// </summary>
        public bool IsMovable
        {
            get
            {
                if (_cluster == null)
                {
                    return false;
                }

                var entities = _cluster.Entities;
                for (var i = 0; i < entities.Count; i++)
                {
                    if (entities[i] is PuzzleTile tile && tile.gameObject.activeInHierarchy)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        protected bool Quitting => _quitting;

        #endregion

        #region Methods

        public void AddedToCluster(Cluster cluster)
        {
            if (_cluster == cluster)
            {
                return;
            }

            _cluster = cluster;
            Changed(this);
        }

        public void RemovedFromCluster(Cluster cluster)
        {
            if (_cluster != cluster)
            {
                return;
            }

            _cluster = null;
            Changed(this);
        }

        public override void CreateSnapshot(ref IEntityStateSnapshot snapshot)
        {
            if (snapshot is not ObstacleSnapshot cache)
            {
                snapshot = cache = new ObstacleSnapshot();
            }

            cache.Obstacle = this;
            cache.Cell = _cell;
            cache.Position = transform.position;
            cache.IsActive = gameObject.activeSelf;
        }

        /// <summary>
        /// Moves the occupancy (and the obstacle) from the former cell to the new one.
        /// </summary>
        protected virtual void ApplyCell(Cell value)
        {
            if (_cell != null && _cell.Occupant == (ICellOccupant)this)
            {
                _cell.Occupant = null;
            }

            _cell = value;
            if (value == null)
            {
                return;
            }

            value.Occupant = this;
            transform.position = value.Position;
        }

        protected virtual void OnEnable()
        {
            if (_cell != null && _cell.Occupant == null)
            {
                _cell.Occupant = this;
            }
        }

        protected virtual void OnDisable()
        {
            if (_cell != null && _cell.Occupant == (ICellOccupant)this)
            {
                _cell.Occupant = null;
            }
        }

        private void OnApplicationQuit()
        {
            _quitting = true;
        }

        #endregion

        #region Nested Types

        private class ObstacleSnapshot : IEntityStateSnapshot
        {
            public Obstacle Obstacle;
            public Cell Cell;
            public Vector3 Position;
            public bool IsActive;

            public void Clear()
            {
                Obstacle = null;
                Cell = null;
            }

            public void Restore(Action<IEntityState> hasChanged)
            {
                var activeChanged = Obstacle.gameObject.activeSelf != IsActive;
                Obstacle.gameObject.SetActive(IsActive);
                if (IsActive)
                {
                    Obstacle.ApplyCell(Cell);
                }
                else
                {
                    Obstacle._cell = Cell;
                }

                Obstacle.transform.position = Position;
                if (activeChanged)
                {
                    hasChanged(Obstacle);
                }
            }
        }

        #endregion
    }
}
