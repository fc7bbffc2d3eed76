// Stand-in for Unity's TextureFormat (UnityEngine engine stand-in).
namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4
    }
}
