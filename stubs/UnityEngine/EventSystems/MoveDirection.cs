// Stand-in for Unity's MoveDirection (UnityEngine engine stand-in).
namespace UnityEngine.EventSystems
{
    public enum MoveDirection
    {
        Left,
        Up,
        Right,
        Down,
        None,
    }
}
