// Stand-in for Unity's IDeselectHandler (UnityEngine engine stand-in).
namespace UnityEngine.EventSystems
{
    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }
}
