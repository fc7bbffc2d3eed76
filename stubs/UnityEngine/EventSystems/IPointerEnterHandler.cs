// Stand-in for Unity's IPointerEnterHandler (UnityEngine engine stand-in).
namespace UnityEngine.EventSystems
{
    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }
}
