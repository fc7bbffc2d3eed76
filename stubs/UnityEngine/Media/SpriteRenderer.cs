// Stand-in for Unity's SpriteRenderer (UnityEngine engine stand-in): sprite, colour and size kept, nothing is drawn.
namespace UnityEngine
{
    public class SpriteRenderer : Renderer
    {
        private Sprite _sprite;
        private Color _color = Color.white;
        private bool _flipX;
        private Vector2 _size = Vector2.one;

        public Sprite sprite
        {
            get => _sprite;
            set
            {
                _sprite = value;
                if (value != null)
                {
                    _size = value.rect.size / value.pixelsPerUnit;
                }
            }
        }

        public Color color
        {
            get => _color;
            set => _color = value;
        }

        public bool flipX
        {
            get => _flipX;
            set => _flipX = value;
        }

        public Vector2 size
        {
            get => _size;
            set => _size = value;
        }
    }
}
