/*
 * An obstacle that, after each beat action while enabled, asks the ClusterManager to join it into
 * one cluster with each clusterable occupant of its four neighbouring cells. It subscribes to
 * BeatBasedActionManager.Finished in OnEnable and unsubscribes in OnDisable, skipping both when no
 * GameplayFrame instance exists.
 */
using Assets.Game.Scripts.PuzzleSystem;
using Assets.Game.Scripts.Visual.Effects;
using UnityEngine;

namespace Assets.Game.Scripts.GameLogic
{
    /// <inheritdoc />
    /// <summary>
    /// Obstacle that joins clusters of neighbouring clusterable entities.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class StickyBlock : Obstacle, IVaporizable
    {
        /// <summary>
        /// Does nothing while the block has no cell; neighbours are tried in the order up, down,
        /// right, left.
        /// </summary>
        public void TryToBuild()
        {
            var cell = Cell;

            if (cell == null)
            {
                return;
            }

            TryToBuildOrUpdateCluster(cell.Up);
            TryToBuildOrUpdateCluster(cell.Down);
            TryToBuildOrUpdateCluster(cell.Right);
            TryToBuildOrUpdateCluster(cell.Left);
        }

        /// <summary>
        /// Only plays the vaporize effect, and skips it while quitting.
        /// </summary>
        public void Vaporize()
        {
            if (Quitting)
            {
                return;
            }

            EffectsCollection.Instance.PlayBlobVaporizeEffect(transform.position);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            var foundInstance = GameplayFrame.Instance;
            if (foundInstance == null)
            {
                return;
            }

            foundInstance.BeatBasedActionManager.Finished -= TryToBuild;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            var foundInstance = GameplayFrame.Instance;
            if (foundInstance == null)
            {
                return;
            }

            foundInstance.BeatBasedActionManager.Finished += TryToBuild;
        }

        /// <summary>
        /// Skips empty cells, occupants that are not IClusterable, and neighbours already in this
        /// block's cluster. The last Build argument is true only when the neighbour is another
        /// StickyBlock.
        /// </summary>
        private void TryToBuildOrUpdateCluster(Cell cell)
        {
            if (!(cell?.Occupant is IClusterable other))
            {
                return;
            }

            if (Cluster == null || Cluster != other.Cluster)
            {
                GameplayFrame.Instance.ClusterManager.Build(this, true, other, other is StickyBlock);
            }
        }
    }
}
