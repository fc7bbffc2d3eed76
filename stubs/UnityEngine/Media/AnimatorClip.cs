// Stand-in-only (not Unity API): the clip of one Animator state: its length, whether it loops, and its events by time.
using System.Collections.Generic;

namespace UnityEngine
{
    internal sealed class AnimatorClip
    {
        internal readonly float Length;
        internal readonly bool Loop;
        internal readonly List<(string Function, float Time, object Argument)> Events;

        internal AnimatorClip(float length, bool loop, IEnumerable<(string, float, object)> events)
        {
            Length = length;
            Loop = loop;
            Events = new List<(string Function, float Time, object Argument)>(events);
            Events.Sort((a, b) => a.Time.CompareTo(b.Time));
        }
    }
}
