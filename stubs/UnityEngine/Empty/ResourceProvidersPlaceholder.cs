// Stand-in for the namespace UnityEngine.ResourceManagement.ResourceProviders (UnityEngine engine stand-in): the game only imports it.
namespace UnityEngine.ResourceManagement.ResourceProviders
{
    internal static class ResourceProvidersPlaceholder
    {
    }
}
