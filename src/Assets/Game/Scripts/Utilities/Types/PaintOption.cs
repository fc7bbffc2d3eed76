using System;

namespace Assets.Game.Scripts.Utilities
{
    /// <summary>
    /// How a painted sprite is placed on a row of cells.
    /// </summary>
    [Serializable]
    public enum PaintOption
    {
        Free,
        LandOnSameSpot,
        LandOnSameSpotYWorldPerspective
    }
}
