// Stand-in for Unity's AudioListener (UnityEngine engine stand-in): a component that hears nothing.
namespace UnityEngine
{
    public class AudioListener : Behaviour
    {
    }
}
