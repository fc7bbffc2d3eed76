// Stand-in for Unity's Renderer (UnityEngine engine stand-in): draw state only, nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        private bool _enabled = true;
        private int _sortingOrder;

        public bool enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public int sortingOrder
        {
            get => _sortingOrder;
            set => _sortingOrder = value;
        }
    }
}
