// Stand-in for the namespace UnityEngine.Rendering (UnityEngine engine stand-in): the game only imports it.
namespace UnityEngine.Rendering
{
    internal static class RenderingPlaceholder
    {
    }
}
