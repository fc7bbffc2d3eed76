namespace Assets.Game.Scripts.GameLogic
{
    /// <summary>
    /// Occupant that is no party member: it only moves when glued into a cluster with puzzle tiles.
    /// </summary>
    public abstract class Obstacle : ClusterableOccupant
    {
        #region Properties

        /// <summary>
        /// An obstacle moves with the party only while its cluster holds a puzzle tile.
        /// </summary>
        public override bool IsMovable
        {
            get
            {
                if (Cluster == null)
                {
                    return false;
                }

                var entities = Cluster.Entities;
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

        #endregion
    }
}
