// Stand-in for Unity's ScrollRect (UnityEngine engine stand-in): holds its content; scrolling is done by the game's scripts.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        [SerializeField] private RectTransform _content;

        public RectTransform content
        {
            get => _content;
            set => _content = value;
        }
    }
}
