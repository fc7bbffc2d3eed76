// Stand-in for Unity's Touch (UnityEngine engine stand-in): one finger on the screen, as fed by the host.
namespace UnityEngine
{
    public struct Touch
    {
        public Vector2 position { get; set; }

        public TouchPhase phase { get; set; }
    }
}
