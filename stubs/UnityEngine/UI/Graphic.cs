// Stand-in for Unity's Graphic (UnityEngine engine stand-in): the base of the UI visuals; keeps its colour, draws nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color _color = Color.white;

        public virtual Color color
        {
            get => _color;
            set => _color = value;
        }
    }
}
