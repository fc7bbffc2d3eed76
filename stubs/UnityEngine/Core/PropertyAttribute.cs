// Stand-in for Unity's PropertyAttribute (UnityEngine engine stand-in): base of inspector attributes, no effect here.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute
    {
    }
}
