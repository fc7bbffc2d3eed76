using System;

namespace Assets.Game.Scripts.Utilities
{
    /// <summary>
    /// How the sorting order of painted sprites runs when a paint task is complete.
    /// </summary>
    [Serializable]
    public enum SortingOrderFlow
    {
        Constant,
        Increasing,
        Decreasing
    }
}
