/*
 * A puzzle tile created at run time from a pool; it takes its id and state from an original tile
 * and takes part in undo. While enabled, it is registered with the SnapshotManager like other
 * entity states. When Init is called, it adds a snapshot to the newest undo step, and restoring
 * that step stores the tile back through the given IStorable.
 */
using Assets.Utilities.Pool;

namespace Assets.Game.Scripts.GameLogic
{
    public class SpawnablePuzzleTile : PuzzleTile, IPoolableGameObject
    {
        /// <summary>
        /// Write-only; copies the id first, then the rest of the state, from the given tile.
        /// </summary>
        public PuzzleTile Original
        {
            set
            {
                SetId(value.Id);
                CopyState(value);
            }
        }

        public void Init(IStorable storable)
        {
            GameplayFrame.Instance.SnapshotManager.AddToLastCollection(new SpawnablePuzzleTileSnapshot(this, storable));
        }

        public void Deinit()
        {
        }

        /// <summary>
        /// Unregisters only after the base class has handled disabling.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            GameplayFrame.Instance.SnapshotManager.Remove(this);
        }

        protected override void OnEnable()
        {
            // Registers for snapshots before the base class handles enabling.
            GameplayFrame.Instance.SnapshotManager.Add(this);
            base.OnEnable();
        }

        private class SpawnablePuzzleTileSnapshot : IEntityStateSnapshot
        {
            private SpawnablePuzzleTile _spawnablePuzzleTile;
            private IStorable _storable;

            public SpawnablePuzzleTileSnapshot(SpawnablePuzzleTile spawnablePuzzleTile, IStorable storable)
            {
                _spawnablePuzzleTile = spawnablePuzzleTile;
                _storable = storable;
            }

            public void Clear()
            {
                _spawnablePuzzleTile = null;
                _storable = null;
            }

            /// <summary>
            /// A cleared snapshot does nothing; otherwise it stores the tile and reports it as
            /// changed.
            /// </summary>
            public void Restore(System.Action<IEntityState> hasChanged)
            {
                if (_storable == null)
                {
                    return;
                }

                _storable.Store();
                hasChanged(_spawnablePuzzleTile);
            }
        }
    }
}
