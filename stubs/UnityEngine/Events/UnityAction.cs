// Stand-in for Unity's UnityAction delegates (UnityEngine engine stand-in).
namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);
}
