/*
 * Cell occupant that can join a cluster: it exposes its cluster and cluster id, is told when added
 * or removed, and raises Changed.
 */
using System;
using Assets.Game.Scripts.PuzzleSystem;

namespace Assets.Game.Scripts.GameLogic
{
    public interface IClusterable : ICellOccupant
    {
        event Action<IClusterable> Changed;

        Cluster Cluster { get; }
        int ClusterId { get; }

        void AddedToCluster(Cluster cluster);
        void RemovedFromCluster(Cluster cluster);
    }
}
