// Stand-in for Unity's DisallowMultipleComponent (UnityEngine engine stand-in): editor only, no effect here.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class DisallowMultipleComponent : Attribute
    {
    }
}
