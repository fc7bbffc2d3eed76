// Stand-in for Unity's BoxCollider2D (UnityEngine engine stand-in): a box in the object's space (scale and rotation included).
using System;

namespace UnityEngine
{
    public class BoxCollider2D : Collider2D
    {
        private Vector2 _size = Vector2.one;

        public Vector2 size
        {
            get => _size;
            set => _size = value;
        }

        internal override bool ContainsLocalPoint(Vector2 point) => Math.Abs(point.x) <= _size.x / 2f && Math.Abs(point.y) <= _size.y / 2f;
    }
}
