// Stand-in for the namespace UnityEngine.Serialization (UnityEngine engine stand-in): the game only imports it.
namespace UnityEngine.Serialization
{
    internal static class SerializationPlaceholder
    {
    }
}
