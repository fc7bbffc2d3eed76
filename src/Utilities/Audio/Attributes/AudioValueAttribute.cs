using UnityEngine;

namespace Assets.Utilities.Audio.Attributes
{
    /// <summary>
    /// Marks a float field as an audio level in decibels, for the inspector.
    /// </summary>
    public class AudioValueAttribute : PropertyAttribute
    {
    }
}
