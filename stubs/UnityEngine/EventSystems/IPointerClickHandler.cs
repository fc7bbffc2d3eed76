// Stand-in for Unity's IPointerClickHandler (UnityEngine engine stand-in).
namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}
