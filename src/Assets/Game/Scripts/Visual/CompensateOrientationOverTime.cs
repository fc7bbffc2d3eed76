using Assets.Utilities.Attributes;
using UnityEngine;

namespace Assets.Game.Scripts.Visual
{
    /// <summary>
    /// Makes game object look to the target object smoothly instead of instantly.
    /// even target object is moving.
    /// </summary>
    [DisallowMultipleComponent]
    public class CompensateOrientationOverTime : MonoBehaviour
    {
        public bool Simulate
        {
            get => _simulate;
            set => _simulate = value;
        }
        public float Strength
        {
            get => _strength;
            set
            {
                if (_allowToOverrideStrength)
                {
                    _strength = Mathf.Clamp(value, 0.001f, 1000);
                }
            }
        }
        public float MaxDistanceToTheStartPoint
        {
            get => _maxDistanceToTheStartPoint;
            set => _maxDistanceToTheStartPoint = Mathf.Max(value, 0.0001f);
        }

        /// <summary>Target point transform.</summary>
        [SerializeField] private Transform _point;
        /// <summary>Is simulation enabled</summary>
        [SerializeField] private bool _simulate = true;
        /// <summary>Speed of movements</summary>
        [SerializeField] private float _strength = 20;
        /// <summary>Is parent movement subtracted from the target point position.</summary>
        [SerializeField] private bool _substractParentMovement = false;
        /// <summary>
        /// If enabled - then strength could be overridden through Strength property.
        /// </summary>
        [SerializeField] private bool _allowToOverrideStrength;
        /// <summary>Is starting distance to the target point has to be preserved.</summary>
        [SerializeField] private bool _keepDistance = false;
        /// <summary>Is target point position has to be clamped based on distance to the start point.</summary>
        [SerializeField] private bool _clampPositionByDistanceToTheStartPoint = false;
        /// <summary>Max distance of target point movement.</summary>
        [SerializeField, Assets.Utilities.Attributes.Min(0.0001f)] private float _maxDistanceToTheStartPoint;

        [Header("Debug")] 
        /// <summary>Debug lines will be drawn if enabled.</summary>
        [SerializeField] private bool _drawGizmos = false;
        
        /// <summary>Source where has to be force applied for point</summary>
        private static Vector3 _forceSource;
        /// <summary>Force that will be applied to target point</summary>
        private static float _forceStrength;
        /// <summary>Is force source enabled</summary>
        private static bool _hasForceSource;
        /// <summary>Frame in which the force was last weakened</summary>
        private static int _forceDecayFrame;
        /// <summary>Start vector from game object to target point.</summary>
        private Vector3 _startToPoint;
        /// <summary>Last frame vector from game object to target point.</summary>
        private Vector3 _toPoint;
        /// <summary>Initial distance to the target point.</summary>
        private float _distance;
        /// <summary>Initial rotation of game object</summary>
        private Quaternion _initialRotation;
        /// <summary>Last frame parent transform position</summary>
        private Vector3 _lastParentPosition;

        /// <summary>
        /// Make force that will be applied to target point when flag is set.
        /// </summary>
        /// <param name="source"> Source position</param>
        /// <param name="strength"> Impulse force</param>
        public static void SetForce(Vector3 source, float strength)
        {
            _hasForceSource = true;
            _forceSource = source;
            _forceStrength = strength;
        }

        /// <summary>
        /// Clear force impulse.
        /// </summary>
        public static void ClearForce()
        {
            _hasForceSource = false;
        }

        private void Awake()
        {
            _startToPoint = _toPoint = _point.position - transform.position;
            _distance = Vector3.Distance(_point.transform.position, transform.position);
            _initialRotation = transform.localRotation;
        }

        private void OnEnable()
        {
            _toPoint = _startToPoint;
            _point.position = transform.position + _startToPoint;
            _hasForceSource = false;
            
            if (_substractParentMovement && transform.parent != null)
            {
                _lastParentPosition = transform.parent.position;
            }

            transform.localRotation = _initialRotation;
        }

        private void LateUpdate()
        {
            if (!_simulate) return;

            if (_hasForceSource)
            {
                //adjust force direction over the game object position
                var forceDirection = (transform.position - _forceSource).normalized;
                //shift point on that direction by force
                _point.position += forceDirection * _forceStrength * Time.deltaTime;
                //make force smoothly disappear over time, once a frame for all instances
                if (_forceDecayFrame != Time.frameCount)
                {
                    _forceDecayFrame = Time.frameCount;
                    _forceStrength *= 0.995f;
                }

                if (_forceStrength < 0.01f)
                {
                    _hasForceSource = false;
                }
            }

            var toPoint = _point.position - transform.position;
            //calculate angle between last frame direction and current direction to the point
            var angle = Vector3.SignedAngle(_toPoint, toPoint, Vector3.forward);
            //apply this angle as local rotation
            transform.localRotation *= Quaternion.AngleAxis(angle, Vector3.forward);
            //save point direction for using next frame
            _toPoint = toPoint;

            //bring target position smoothly over time to the point where it was at awake, when game object has init rotation
            _point.position = Vector3.Lerp(_point.position, transform.position + _startToPoint, Mathf.Clamp01(_strength * Time.deltaTime));

            if (_keepDistance)
            {
                //recalculate target point based on its direction and initial distance to the game object
                var directionToPoint = (_point.position - transform.position).normalized;
                _point.position = transform.position + directionToPoint * _distance;
            }

            if (_substractParentMovement && transform.parent != null)
            {
                //calculate movement of parent transform over last frame
                var parentMovement = transform.parent.position - _lastParentPosition;
                //substract it from target
                _point.position -= parentMovement;
                //save parent position for next frame
                _lastParentPosition = transform.parent.position;
                //normalize position to keep distance
                var directionToPoint = (_point.position - transform.position).normalized;
                _point.position = transform.position + directionToPoint * _distance;
            }

            if (_clampPositionByDistanceToTheStartPoint)
            {
                //calculate the initial target point position
                var targetStartPosition = transform.position + _startToPoint;

                //if the current target point is distanced to much
                if (Vector3.Distance(_point.position, targetStartPosition) > _maxDistanceToTheStartPoint)
                {
                    //  then clamp it
                    _point.position = targetStartPosition + (_point.position - targetStartPosition).normalized *
                        _maxDistanceToTheStartPoint;
                }
            }
        }

        private void OnDrawGizmos()
        {
            if (_point == null || !_drawGizmos) return;

            Gizmos.color = Color.magenta;
            Gizmos.DrawLine(transform.position, _point.position);
            Gizmos.DrawSphere(_point.position, 0.1f);
        }
    }
}
