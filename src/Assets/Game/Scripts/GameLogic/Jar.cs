using UnityEngine;

namespace Assets.Game.Scripts.GameLogic
{
    /// <summary>
    /// Pooled obstacle spawned by the SpawnableManager; it only occupies its cell.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class Jar : Obstacle
    {
    }
}
