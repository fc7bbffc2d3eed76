// Stand-in for Unity's IPointerExitHandler (UnityEngine engine stand-in).
namespace UnityEngine.EventSystems
{
    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}
