// Stand-in for Unity's IEventSystemHandler (UnityEngine engine stand-in): the base of the UI event handlers.
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }
}
