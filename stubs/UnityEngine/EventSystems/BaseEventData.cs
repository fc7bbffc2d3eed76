// Stand-in for Unity's BaseEventData (UnityEngine engine stand-in).
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }
}
