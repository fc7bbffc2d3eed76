// Stand-in for Unity's GradientMode (UnityEngine engine stand-in).
namespace UnityEngine
{
    public enum GradientMode
    {
        Blend = 0,
        Fixed = 1
    }
}
