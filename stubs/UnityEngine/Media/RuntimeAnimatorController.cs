// Stand-in for Unity's RuntimeAnimatorController (UnityEngine engine stand-in): the states an Animator can play, given by the host.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        internal readonly Dictionary<string, AnimatorClip> Clips = new Dictionary<string, AnimatorClip>();

        // The entry state, played when the Animator is enabled: the first state given.
        internal string DefaultState;
    }
}
