// Stand-in for Unity's AudioMixerGroup (UnityEngine engine stand-in): an output group of a mixer.
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        /// <summary>The mixer the group belongs to (set by the host, as the mixer asset holds its groups).</summary>
        public AudioMixer audioMixer { get; set; }
    }
}
