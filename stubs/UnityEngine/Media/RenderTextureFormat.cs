// Stand-in for Unity's RenderTextureFormat (UnityEngine engine stand-in).
namespace UnityEngine
{
    public enum RenderTextureFormat
    {
        ARGB32 = 0
    }
}
