// Stand-in for Unity's ISelectHandler (UnityEngine engine stand-in).
namespace UnityEngine.EventSystems
{
    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }
}
