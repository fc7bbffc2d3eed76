// Stand-in for Unity's AudioMixerGroup (UnityEngine engine stand-in): an output group of a mixer.
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }
}
