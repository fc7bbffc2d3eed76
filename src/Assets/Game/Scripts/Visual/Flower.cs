/*
 * Makes each child trail behind this object's rotation, like leaves swinging on a stem: each child
 * keeps a lagging end point that LateUpdate eases toward its rest direction, then turns the
 * child's up axis to face it.
 */
using UnityEngine;

namespace Assets.Game.Scripts.Visual
{
    /// <summary>
    /// Component that provides constant swing movement for itself.
    /// </summary>
    public class Flower : MonoBehaviour
    {
        [SerializeField] private float _swingIntoSpeed = 1;

        private Transform[] _transforms;
        private LeafEndPoint[] _leafEndPoints;

        private void Awake()
        {
            // Children are captured once here, so children added later are not swung.
            _transforms = new Transform[transform.childCount];
            _leafEndPoints = new LeafEndPoint[transform.childCount];

            for (int i = 0; i < _transforms.Length; i++)
            {
                _transforms[i] = transform.GetChild(i);

                _leafEndPoints[i].Position = _transforms[i].position + _transforms[i].up;
                // Kept in the parent's local frame, so rotating the parent rotates the rest
                // direction.
                _leafEndPoints[i].Direction = Quaternion.Inverse(transform.rotation) * _transforms[i].up;
            }
        }

        private void LateUpdate()
        {
            for (int i = 0; i < _transforms.Length; i++)
            {
                var parentQuaternion = transform.rotation;
                var rotatedDirection = _transforms[i].position + parentQuaternion * _leafEndPoints[i].Direction -
                                       _leafEndPoints[i].Position;
                // Each frame closes deltaTime times speed of the gap; speed 1 at 60 fps closes
                // about a sixtieth.
                _leafEndPoints[i].Position += rotatedDirection * Time.deltaTime * _swingIntoSpeed;
                _transforms[i].up = (_leafEndPoints[i].Position - _transforms[i].position).normalized;
            }
        }

        private void OnDrawGizmos()
        {
            // The arrays exist only after Awake, so nothing is drawn in edit mode.
            if (!Application.isPlaying) return;

            for (int i = 0; i < _transforms.Length; i++)
            {
                Gizmos.DrawLine(_transforms[i].position, _leafEndPoints[i].Position);
                Gizmos.DrawSphere(_leafEndPoints[i].Position, 0.1f);
            }
        }

        private struct LeafEndPoint
        {
            public Vector3 Position;
            public Vector3 Direction;
        }
    }
}
