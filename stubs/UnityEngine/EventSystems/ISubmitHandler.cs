// Stand-in for Unity's ISubmitHandler (UnityEngine engine stand-in).
namespace UnityEngine.EventSystems
{
    public interface ISubmitHandler : IEventSystemHandler
    {
        void OnSubmit(BaseEventData eventData);
    }
}
