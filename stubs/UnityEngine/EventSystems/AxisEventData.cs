// Stand-in for Unity's AxisEventData (UnityEngine engine stand-in): a navigation move.
namespace UnityEngine.EventSystems
{
    public class AxisEventData : BaseEventData
    {
        public Vector2 moveVector { get; set; }
    }
}
