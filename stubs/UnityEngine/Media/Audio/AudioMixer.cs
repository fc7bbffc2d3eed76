// Stand-in for Unity's AudioMixer (UnityEngine engine stand-in): exposed parameters kept by name, no mixing.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            _parameters[name] = value;
            return true;
        }
    }
}
