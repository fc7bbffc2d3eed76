// Stand-in for Unity's SpriteMeshType (UnityEngine engine stand-in).
namespace UnityEngine
{
    public enum SpriteMeshType
    {
        FullRect = 0,
        Tight = 1
    }
}
