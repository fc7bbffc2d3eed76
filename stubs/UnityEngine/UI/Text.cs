// Stand-in for Unity's legacy UI Text (UnityEngine engine stand-in): keeps its text; draws nothing.
namespace UnityEngine.UI
{
    public class Text : Graphic
    {
        [SerializeField] private string _text = string.Empty;

        public virtual string text
        {
            get => _text;
            set => _text = value ?? string.Empty;
        }
    }
}
