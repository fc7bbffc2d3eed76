// Stand-in for Unity's SendMessageOptions (UnityEngine engine stand-in).
namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver,
    }
}
