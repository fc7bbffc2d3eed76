using UnityEngine;

namespace Assets.Utilities.Audio
{
    public static class AudioMath
    {
        /// <summary>
        /// Linear volume (0..1 for dB up to 0) of a level in decibels; -80 dB and below is silence.
        /// </summary>
        public static float dBToVolume(float dB)
        {
            return dB <= -80f ? 0f : Mathf.Pow(10f, dB / 20f);
        }
    }
}
