// Stand-in for Unity's HideInInspector (UnityEngine engine stand-in): inspector only, no effect here.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }
}
