// Stand-in for Unity's Canvas (UnityEngine engine stand-in): the root of a UI tree; renders nothing.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        [SerializeField] private Camera _worldCamera;

        public Camera worldCamera
        {
            get => _worldCamera;
            set => _worldCamera = value;
        }
    }
}
