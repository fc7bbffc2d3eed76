// Stand-in for Unity's ExecuteInEditMode (UnityEngine engine stand-in): editor only, no effect here.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }
}
