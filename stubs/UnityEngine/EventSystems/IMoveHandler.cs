// Stand-in for Unity's IMoveHandler (UnityEngine engine stand-in).
namespace UnityEngine.EventSystems
{
    public interface IMoveHandler : IEventSystemHandler
    {
        void OnMove(AxisEventData eventData);
    }
}
