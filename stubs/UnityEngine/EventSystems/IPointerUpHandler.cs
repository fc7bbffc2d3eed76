// Stand-in for Unity's IPointerUpHandler (UnityEngine engine stand-in).
namespace UnityEngine.EventSystems
{
    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }
}
