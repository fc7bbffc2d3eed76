using System;

namespace Assets.Game.Scripts.Utilities
{
    /// <summary>
    /// How strongly the wind sways the decoration, on mobile devices and on desktops.
    /// </summary>
    [Serializable]
    public struct WindStrength
    {
        public float Mobile;
        public float Desktop;
    }
}
