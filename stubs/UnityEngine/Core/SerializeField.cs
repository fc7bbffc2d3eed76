// Stand-in for Unity's SerializeField (UnityEngine engine stand-in): Instantiate copies fields marked with it.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}
