// Stand-in for Unity's PointerEventData (UnityEngine engine stand-in): one pointer event fed by the host.
namespace UnityEngine.EventSystems
{
    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2,
        }

        public InputButton button { get; set; }
    }
}
