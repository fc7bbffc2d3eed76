using System;
using Assets.Game.Scripts.Audio;
using Assets.Game.Scripts.PuzzleSystem;
using Assets.Game.Scripts.Visual.Effects;
using UnityEngine;

namespace Assets.Game.Scripts.GameLogic
{
    /// <summary>
    /// Party member: moves with the player's input and combines with adjacent tiles of the same id.
    /// </summary>
    public class PuzzleTile : GameplayObject, ICellOccupant, IClusterable, IVaporizable
    {
        #region Fields

        [SerializeField] private bool _isBlank;
        [SerializeField] private bool _isCombinable = true;
        [SerializeField] private Color _mainColor = Color.white;
        [SerializeField] private int _clusterId;
        [SerializeField] private SoundEffect _combinedSoundEffect;
        [SerializeField] private SoundEffect _combineFailedSoundEffect;

        private Cell _cell;
        private Cluster _cluster;
        private bool _alreadyCombined;
        private bool _alreadyVaporized;
        private bool _quitting;

        #endregion

        #region Events

        public event Action<IClusterable> Changed = clusterable => { };

        #endregion

        #region Properties

        public MonoBehaviour Behaviour => this;
        public bool IsBlank => _isBlank;
        public bool IsCombinable => _isCombinable;
        public bool IsMovable => true;
        public Color MainColor => _mainColor;
        public Cluster Cluster => _cluster;
        public int ClusterId => _clusterId;
        public bool AlreadyCombined => _alreadyCombined;
        public bool AlreadyVaporized => _alreadyVaporized;

        /// <summary>
        /// Moves the occupancy (and the tile) from the former cell to the new one.
        /// </summary>
        public Cell Cell
        {
            get => _cell;
            set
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
        }

        #endregion

        #region Methods

        public void Combined()
        {
            if (_alreadyCombined)
            {
                return;
            }

            _alreadyCombined = true;
            EffectsCollection.Instance.PlayStarParticleEffect(transform.position, _mainColor);
            _combinedSoundEffect?.Play();
            gameObject.SetActive(false);
        }

        public void CombineFailed()
        {
            _combineFailedSoundEffect?.Play();
        }

        public void Vaporize()
        {
            _alreadyVaporized = true;
            EffectsCollection.Instance.PlayPuzzleTileVaporizeEffect(transform.position, _mainColor);
        }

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
            if (snapshot is not PuzzleTileSnapshot cache)
            {
                snapshot = cache = new PuzzleTileSnapshot();
            }

            cache.Tile = this;
            cache.Cell = _cell;
            cache.Position = transform.position;
            cache.IsActive = gameObject.activeSelf;
            cache.AlreadyCombined = _alreadyCombined;
            cache.AlreadyVaporized = _alreadyVaporized;
        }

        /// <summary>
        /// Takes over the look and rules of the tile this one duplicates.
        /// </summary>
        protected void CopyState(PuzzleTile source)
        {
            _isBlank = source._isBlank;
            _isCombinable = source._isCombinable;
            _mainColor = source._mainColor;
            _alreadyCombined = false;
            _alreadyVaporized = false;
        }

        protected virtual void OnEnable()
        {
            if (_cell != null && _cell.Occupant == null)
            {
                _cell.Occupant = this;
            }

            var frame = GameplayFrame.Instance;
            if (frame != null && frame.PuzzleTilesController != null)
            {
                frame.PuzzleTilesController.Add(this);
            }
        }

        protected virtual void OnDisable()
        {
            if (_cell != null && _cell.Occupant == (ICellOccupant)this)
            {
                _cell.Occupant = null;
            }

            var frame = GameplayFrame.Instance;
            if (_quitting || frame == null || frame.PuzzleTilesController == null)
            {
                return;
            }

            frame.PuzzleTilesController.Remove(this);
        }

        private void OnApplicationQuit()
        {
            _quitting = true;
        }

        #endregion

        #region Nested Types

        private class PuzzleTileSnapshot : IEntityStateSnapshot
        {
            public PuzzleTile Tile;
            public Cell Cell;
            public Vector3 Position;
            public bool IsActive;
            public bool AlreadyCombined;
            public bool AlreadyVaporized;

            public void Clear()
            {
                Tile = null;
                Cell = null;
            }

            public void Restore(Action<IEntityState> hasChanged)
            {
                var activeChanged = Tile.gameObject.activeSelf != IsActive;
                Tile._alreadyCombined = AlreadyCombined;
                Tile._alreadyVaporized = AlreadyVaporized;
                Tile.gameObject.SetActive(IsActive);
                if (IsActive)
                {
                    Tile.Cell = Cell;
                }
                else
                {
                    Tile._cell = Cell;
                }

                Tile.transform.position = Position;
                if (activeChanged)
                {
                    hasChanged(Tile);
                }
            }
        }

        #endregion
    }
}
