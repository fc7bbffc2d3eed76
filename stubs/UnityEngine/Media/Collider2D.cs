// Stand-in for Unity's Collider2D (UnityEngine engine stand-in): a 2D shape tested with real math against points; no physics.
namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        private Vector2 _offset;

        public Vector2 offset
        {
            get => _offset;
            set => _offset = value;
        }

        public bool OverlapPoint(Vector2 point)
        {
            if (!enabled || !gameObject.activeInHierarchy) return false;
            return ContainsLocalPoint((Vector2)ToLocal(transform, point) - _offset);
        }

        // A bare Collider2D has no shape; the shaped colliders override this (point in the collider's own space, offset removed).
        internal virtual bool ContainsLocalPoint(Vector2 point) => false;

        private static Vector3 ToLocal(Transform t, Vector3 world)
        {
            Vector3 p = Quaternion.Inverse(t.localRotation) * ((t.parent != null ? ToLocal(t.parent, world) : world) - t.localPosition);
            Vector3 s = t.localScale;
            return new Vector3(s.x != 0f ? p.x / s.x : float.PositiveInfinity, s.y != 0f ? p.y / s.y : float.PositiveInfinity, p.z);
        }
    }
}
