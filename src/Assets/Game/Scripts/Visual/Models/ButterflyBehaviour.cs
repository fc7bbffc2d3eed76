/*
 * Drives a butterfly that wanders to a random target, lands there and rests, with movement in
 * coroutines and the visual motion in LateUpdate. Behave runs the cycle: it lays out a jittered
 * chain of waypoints toward the chosen target and writes each one into _nextPosition while
 * FlyAround steers toward it. It then stops FlyAround and runs Land onto the final, unjittered
 * point. Both movement coroutines store _distanceToNextPosition, which LateUpdate reads to scale
 * hover height and wing bob. While _updateOrientation is set, LateUpdate also turns the wings body
 * to face the frame-to-frame motion, and it beats the wings faster while height is rising.
 */
using System.Collections;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Models
{
    public class ButterflyBehaviour : MonoBehaviour
    {
        [SerializeField]
        private Transform[] _targets;
        [SerializeField]
        private float _speed;
        [SerializeField]
        private float _speedToLandPosition = 1f;
        [SerializeField]
        private float _wingsSpeed = 10f;
        [SerializeField]
        private float _minDistanceToLand;
        [SerializeField]
        private float _maxFlyAroundSpeed = 2.5f;

        [Header("Model")]
        [SerializeField]
        private Transform _wingLeft;
        [SerializeField]
        private Transform _wingRight;
        [SerializeField]
        private Transform _wingsBody;

        [SerializeField]
        private float _maxFlightHeight;

        private Coroutine _flyCoroutine;
        private Vector3 _nextPosition;
        private Vector3 _velocity;
        /// <summary>
        /// Position seen by the last LateUpdate that updated orientation.
        /// </summary>
        private Vector3 _lastPosition;
        
        private float _distanceToNextPosition;
        /// <summary>
        /// Eased copy of the clamped distance; it falls toward 0 after landing, so the butterfly
        /// settles flat.
        /// </summary>
        private float _heightMultiplier;
        private bool _updateOrientation;

        private float _lastFlightHeight;

        /// <summary>
        /// Per-frame wing phase increment, eased between 0 and _wingsSpeed.
        /// </summary>
        private float _flutterSpeed;
        private float _wingsTime;

        /// <summary>
        /// Stopping all coroutines also ends FlyAround, so the handle is cleared. Re-enabling
        /// starts a fresh cycle from wherever the butterfly is.
        /// </summary>
        private void OnDisable()
        {
            _flyCoroutine = null;
            StopAllCoroutines();
        }

        private void OnEnable()
        {
            StartCoroutine(Behave());
        }

        private void LateUpdate()
        {
            if (_updateOrientation)
            {
                // Heading comes from actual movement since the last update, not from the target.
                Vector3 direction = (transform.position - _lastPosition).normalized;
                float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;

                _wingsBody.localRotation = Quaternion.AngleAxis(angle - 90, Vector3.forward);

                _lastPosition = transform.position;
            }
            
            // Each frame the multiplier moves a 2·deltaTime fraction toward the distance clamped
            // to 0 to 1, so height fades as the butterfly nears its landing point.
            _heightMultiplier = Mathf.Lerp(_heightMultiplier, Mathf.Clamp01(_distanceToNextPosition), Time.deltaTime * 2f);

            // Perlin noise of the scaled position gives a smooth height that changes as the
            // butterfly moves.
            float flightHeight = Mathf.PerlinNoise(transform.position.x * 2f, transform.position.y * 2f) * _heightMultiplier * _maxFlightHeight;

            Vector3 wingsBodyPosition = Vector3.back * flightHeight;

            // Enforces a minimum lift of 0.075 × multiplier; with multiplier 1 and height 0.02, z
            // becomes −0.075. The later forward bob of up to the same amount brings z back to 0 at
            // most.
            if (wingsBodyPosition.z > -0.075f * _heightMultiplier)
            {
                wingsBodyPosition.z = -0.075f * _heightMultiplier;
            }

            _wingsBody.localPosition = wingsBodyPosition;

            var heightDelta = flightHeight - _lastFlightHeight;
            // Mathf.Sign returns 1 for zero, so a steady height counts as rising; rising ramps the
            // flutter up at 1.5× rate, and falling lets it decay at 0.5×.
            var heightDeltaSign = Mathf.Sign(heightDelta);
            _flutterSpeed = Mathf.Lerp(_flutterSpeed, heightDeltaSign > 0 ? _wingsSpeed : 0f,
                Time.deltaTime * (heightDeltaSign > 0 ? 1.5f : 0.5f));

            // Phase is added once per frame, with no deltaTime factor.
            _wingsTime += _flutterSpeed;

            float wingsOpening = (Mathf.Sin(_wingsTime) + 1f) * 0.5f;
            float wingsAngle = 90 * wingsOpening;
            Vector3 up = Quaternion.Inverse(_wingsBody.rotation) * _wingsBody.up;

            _wingRight.localRotation = Quaternion.AngleAxis(wingsAngle, up);
            _wingLeft.localRotation = Quaternion.AngleAxis(-wingsAngle, up);

            _wingsBody.transform.localPosition += new Vector3(0, 0, wingsOpening * 0.075f * _heightMultiplier);

            _lastFlightHeight = flightHeight;
        }

        private IEnumerator Behave()
        {
            if (_targets.Length == 0)
            {
                yield break;
            }

            while (true)
            {
                Vector3 startPosition = transform.position;

                var targetPosition = _targets[Random.Range(0, _targets.Length)];

                Vector3 targetPoint = targetPosition.position;
                float distance = Vector3.Distance(targetPoint, startPosition);
                Vector3 direction = (targetPoint - startPosition).normalized;

                // Integer Random.Range excludes the max, giving 10 to 19 waypoints.
                int numberOfSubTargetPositions = Random.Range(10, 20);
                int subTargetPosition = 0;

                _flyCoroutine = StartCoroutine(FlyAround());
                _updateOrientation = true;

                while (subTargetPosition < numberOfSubTargetPositions)
                {
                    // Waypoint k of n lies k/n of the way along the straight line.
                    float ratio = ((float) ++subTargetPosition / numberOfSubTargetPositions);
                    _nextPosition = startPosition + (direction * (distance * ratio));

                    // Every waypoint but the last is pushed in a random XY direction by up to 1 −
                    // ratio units, so the jitter shrinks toward the target and the last waypoint
                    // is the exact target point.
                    if (subTargetPosition < numberOfSubTargetPositions)
                    {
                        _nextPosition += Quaternion.AngleAxis(Random.Range(0f, 360f), Vector3.forward) *
                                         new Vector3(0, Random.Range(0f, (1f - ratio)) * 1, 0f);
                    }

                    // Each waypoint is held for 1 to 3 seconds, whether or not it was reached.
                    yield return new WaitForSeconds(Random.Range(1f, 3f));
                }

                yield return new WaitForSeconds(Random.Range(1f, 2f));

                StopCoroutine(_flyCoroutine);
                _flyCoroutine = null;

                yield return Land();

                // Orientation freezes during the 7 to 10 second rest.
                _updateOrientation = false;

                yield return new WaitForSeconds(Random.Range(7f, 10f));
            }
        }

        private IEnumerator Land()
        {
            do
            {
                // Distance is taken before the move, so the body runs at least once, and the loop
                // ends on the first frame that starts within _minDistanceToLand. The position
                // changes only when _speed is nonzero.
                _distanceToNextPosition = Vector3.Distance(transform.position, _nextPosition);

                Vector3 direction = (_nextPosition - transform.position).normalized;

                // Velocity eases toward a speed of at least _speedToLandPosition, higher while far
                // away; the reset to zero afterwards makes the next flight start from rest.
                _velocity =
                    Vector3.Lerp(_velocity, direction * Mathf.Max(_distanceToNextPosition, _speedToLandPosition),
                        Time.deltaTime);
                transform.position += _velocity * (_speed * Time.deltaTime);

                yield return new WaitForEndOfFrame();
            } while (_distanceToNextPosition > _minDistanceToLand);

            _velocity = Vector3.zero;
        }

        private IEnumerator FlyAround()
        {
            while (true)
            {
                if (transform.position != _nextPosition)
                {
                    _distanceToNextPosition = Vector3.Distance(transform.position, _nextPosition);
                    // With the clamp, acceleration is 4·deltaTime at 0.5 and about 0.44·deltaTime
                    // at 1.5, so the pull grows as the butterfly closes in and it tends to
                    // overshoot and circle the waypoint.
                    _distanceToNextPosition = Mathf.Clamp(_distanceToNextPosition, 0.5f, 1.5f);

                    Vector3 direction = (_nextPosition - transform.position).normalized;

                    _velocity += direction * (Time.deltaTime /
                                              (_distanceToNextPosition * _distanceToNextPosition));

                    // Above the cap, velocity is set to full speed straight at the waypoint, which
                    // also removes sideways drift.
                    if (_velocity.magnitude > _maxFlyAroundSpeed)
                    {
                        _velocity = direction * _maxFlyAroundSpeed;
                    }

                    // Step scale clamp01(d²) is 0.25 at the 0.5 floor and 1 from distance 1
                    // upward.
                    transform.position += _velocity * (_speed * Time.deltaTime) *
                                          Mathf.Clamp01(_distanceToNextPosition * _distanceToNextPosition);
                }

                yield return new WaitForEndOfFrame();
            }
        }

        private void OnDrawGizmos()
        {
            // Drawing is limited to play mode, because _nextPosition is set only by Behave.
            if(!Application.isPlaying)
                return;

            Gizmos.DrawLine(transform.position, _nextPosition);
            
            for (int i = 0; i < _targets.Length; ++i)
            {
                Gizmos.DrawSphere(_targets[i].position, 0.1f);
            }
            
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(transform.position, 0.1f);
            
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireSphere(_nextPosition, 0.1f);
        }
    }
}
