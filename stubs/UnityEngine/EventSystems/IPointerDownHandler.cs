// Stand-in for Unity's IPointerDownHandler (UnityEngine engine stand-in).
namespace UnityEngine.EventSystems
{
    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }
}
