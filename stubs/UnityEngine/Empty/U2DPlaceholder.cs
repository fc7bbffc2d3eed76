// Stand-in for the namespace UnityEngine.U2D (UnityEngine engine stand-in): the game only imports it.
namespace UnityEngine.U2D
{
    internal static class U2DPlaceholder
    {
    }
}
