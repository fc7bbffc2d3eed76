/*
 * Base grid occupant that tracks its cell and its cluster membership and keeps the cell's Occupant
 * reference in step. Setting Cell runs ApplyCell: it frees the old cell only if that cell still
 * points here, claims the new cell and snaps the position. Enabling and disabling claim or free
 * the cell in the same way. Cluster membership is reported through AddedToCluster and
 * RemovedFromCluster, and each real change raises Changed. Snapshots record the cell, position and
 * active flag, and derived snapshots restore any further state through RestoreState.
 */
using System;
using Assets.Game.Scripts.PuzzleSystem;
using UnityEngine;

namespace Assets.Game.Scripts.GameLogic
{
    /// <summary>
    /// Cell occupant that can be glued into a cluster: the common part of puzzle tiles and obstacles.
    /// </summary>
    public abstract class ClusterableOccupant : GameplayObject, ICellOccupant, IClusterable
    {
        #region Fields

        [SerializeField] private int _clusterId;

        private Cell _cell;
        private Cluster _cluster;
        private bool _quitting;

        #endregion

        #region Events

        /// <summary>
        /// Starts with an empty handler, so it can be raised without a null check.
        /// </summary>
        public event Action<IClusterable> Changed = clusterable => { };

        #endregion

        #region Properties

        public MonoBehaviour Behaviour => this;
        public Cluster Cluster => _cluster;
        public int ClusterId => _clusterId;
        public abstract bool IsMovable { get; }

        public Cell Cell
        {
            get => _cell;
            set => ApplyCell(value);
        }

        protected bool Quitting => _quitting;

        #endregion

        #region Methods

        public void AddedToCluster(Cluster cluster)
        {
            // A repeated notice for the same cluster is ignored, so Changed fires only on a real
            // change.
            if (_cluster == cluster)
            {
                return;
            }

            _cluster = cluster;
            Changed(this);
        }

        public void RemovedFromCluster(Cluster cluster)
        {
            // Removal from a cluster the entity no longer belongs to is ignored.
            if (_cluster != cluster)
            {
                return;
            }

            _cluster = null;
            Changed(this);
        }

        public override void CreateSnapshot(ref IEntityStateSnapshot snapshot)
        {
            if (snapshot is not OccupantSnapshot cache)
            {
                snapshot = cache = new OccupantSnapshot();
            }

            cache.Take(this);
        }

        /// <summary>
        /// Moves the occupancy (and the object) from the former cell to the new one.
        /// </summary>
        protected virtual void ApplyCell(Cell value)
        {
            // The old cell is freed only if it still holds this occupant, so an occupant that has
            // taken it over is not evicted.
            if (_cell != null && _cell.Occupant == (ICellOccupant)this)
            {
                _cell.Occupant = null;
            }

            _cell = value;
            if (value == null)
            {
                return;
            }

            // The new cell is claimed even if another occupant is recorded there.
            value.Occupant = this;
            transform.position = value.Position;
        }

        protected virtual void OnEnable()
        {
            // On enable the cell is reclaimed only when it is empty, so an occupant that arrived
            // meanwhile keeps it.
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

        protected class OccupantSnapshot : IEntityStateSnapshot
        {
            private ClusterableOccupant _occupant;
            private Cell _cell;
            private Vector3 _position;
            private bool _isActive;

            public void Take(ClusterableOccupant occupant)
            {
                _occupant = occupant;
                _cell = occupant._cell;
                _position = occupant.transform.position;
                // activeSelf is stored, so the restore sets the object's own flag rather than its
                // inherited state.
                _isActive = occupant.gameObject.activeSelf;
            }

            public void Clear()
            {
                _occupant = null;
                _cell = null;
            }

            public void Restore(Action<IEntityState> hasChanged)
            {
                // Compared before anything changes, so the callback reports only an actual change
                // of the active flag.
                var activeChanged = _occupant.gameObject.activeSelf != _isActive;
                RestoreState(_occupant);
                _occupant.gameObject.SetActive(_isActive);
                // An active occupant reclaims its recorded cell through ApplyCell. An inactive one
                // only remembers the cell, so the cell stays free until OnEnable claims it, if it
                // is still empty then.
                if (_isActive)
                {
                    _occupant.ApplyCell(_cell);
                }
                else
                {
                    _occupant._cell = _cell;
                }

                // Written last, overriding the cell position ApplyCell set, so a position captured
                // mid-move is restored exactly.
                _occupant.transform.position = _position;
                if (activeChanged)
                {
                    hasChanged(_occupant);
                }
            }

            /// <summary>
            /// Restores what the occupant keeps besides its place, before it is activated or deactivated.
            /// </summary>
            protected virtual void RestoreState(ClusterableOccupant occupant)
            {
            }
        }

        #endregion
    }
}
