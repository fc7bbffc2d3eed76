/*
 * Moves a butterfly in hops between a fixed set of target points and animates its wings, all from
 * one coroutine started on enable. Awake records the start position and stores each target
 * relative to it. The coroutine then loops forever: NextTargetPosition picks a target, the
 * butterfly flies there along an eased path that rises in an arc, then it rests for a random pause
 * while the wings beat slowly. World positions are rebuilt each frame from these relative points
 * plus the parent PuzzleMap's position, so the flight follows the map if it moves.
 */
using System.Collections;
using UnityEngine;
using Assets.Game.Scripts.Visual.UI;

namespace Assets.Game.Scripts.Visual.Models
{
    public class Butterfly : MonoBehaviour
    {
        [SerializeField]
        private float _minPause = 1f;
        [SerializeField]
        private float _maxPause = 3f;
        [SerializeField]
        private float _speed = 1f;
        [SerializeField]
        private float _wingsSpeed = 10f;
        [SerializeField]
        private float _directionUpdateDelay = 0.05f;

        [SerializeField]
        private Transform[] _targets;
        [SerializeField]
        private Transform _wingLeft;
        [SerializeField]
        private Transform _wingRight;
        [SerializeField]
        private Transform _modelBody;
        [SerializeField]
        private Transform _wingsBody;

        [SerializeField]
        private float _flightHeight = 0.3f;

        /// <summary>
        /// Target positions relative to _offset, captured once in Awake; moving a target Transform
        /// later does not change them.
        /// </summary>
        private Vector3[] _targetPositions;
        private PuzzleMap _puzzleMap;

        /// <summary>
        /// World position at Awake, used as the origin for all path points.
        /// </summary>
        private Vector3 _offset;
        private Vector3 _fromPosition;
        private Vector3 _toPosition;
        /// <summary>
        /// Starts at 0, and each step advances by at least one, so with two or more targets the
        /// first leg goes to a later target.
        /// </summary>
        private int _currentTargetIdx;

        private void Awake()
        {
            // A PuzzleMap must exist on this object or a parent, since the flight loop reads its
            // transform every frame.
            _puzzleMap = GetComponentInParent<PuzzleMap>();

            _offset = transform.position;

            _targetPositions = new Vector3[_targets.Length];

            for (int i = 0; i < _targets.Length; ++i)
            {
                _targetPositions[i] = _targets[i].position - _offset;
            }
        }

        private void OnEnable()
        {
            StartCoroutine(Execute());
        }

        private IEnumerator Execute()
        {
            float wingsTime = 0f;

            while (true)
            {
                // The first leg starts from the zero vector, that is from _offset, because
                // _toPosition has not been set yet.
                NextTargetPosition();

                float nextDirectionUpdateIn = _directionUpdateDelay;
                float distance = Vector3.Distance(transform.localPosition, _toPosition);
                // Leg time is distance over _speed; a zero-length leg skips the flight loop and
                // goes straight to the pause.
                float duration = distance / _speed;
                float t = 0f;

                while (t < duration)
                {
                    t += Time.deltaTime;

                    float ratio = t / duration;

                    if (ratio >= 1f)
                    {
                        ratio = 1f;
                    }

                    // arc is a parabola that is 0 at both ends and 1 halfway, and easedRatio is
                    // the smoothstep 3r²−2r³; at ratio 0.5 the lift is 1 × 0.5 × 0.3 = 0.15 with
                    // the default height.
                    float centeredRatio = ratio * 2f - 1f;
                    float arc = 1f - centeredRatio * centeredRatio;
                    float easedRatio = (-ratio * ratio * (2 * ratio - 3));

                    // Wing phase advances in step with arc, so flapping slows toward a stop near
                    // takeoff and landing.
                    wingsTime += arc * Time.deltaTime;

                    Vector3 pos = Vector3.Lerp(_fromPosition, _toPosition, easedRatio) + new Vector3(0, arc * easedRatio * _flightHeight, 0);

                    nextDirectionUpdateIn -= Time.deltaTime;

                    // Heading is refreshed every _directionUpdateDelay seconds and only in the
                    // first half of a leg, so the butterfly keeps its last heading while settling.
                    if (nextDirectionUpdateIn <= 0 && ratio < 0.5f)
                    {
                        Vector3 direction = (_toPosition - pos).normalized;
                        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;

                        // Atan2 gives the angle from +x; subtracting 90 turns the model's +y axis
                        // toward the target.
                        transform.localRotation = Quaternion.AngleAxis(angle - 90, Vector3.forward);

                        nextDirectionUpdateIn = _directionUpdateDelay;
                    }

                    var worldPosition = pos + _offset + _puzzleMap.transform.position;
                    transform.position = worldPosition;

                    float wingsOpening = (Mathf.Sin(wingsTime * Mathf.PI * 2f * _wingsSpeed) + 1f) * 0.5f;
                    float wingsAngle = 90 * wingsOpening;
                    var up = Quaternion.Inverse(_wingsBody.rotation) * _wingsBody.up;

                    _wingRight.localRotation = Quaternion.AngleAxis(wingsAngle, up);
                    _wingLeft.localRotation = Quaternion.AngleAxis(-wingsAngle, up);

                    // The model body keeps its own z and follows only in x and y.
                    worldPosition.z = _modelBody.transform.position.z;
                    _modelBody.transform.position = worldPosition;
                    _wingsBody.transform.localRotation = transform.rotation;
                    _wingsBody.transform.localPosition = new Vector3(0, 0, wingsOpening * 0.075f);


                    yield return new WaitForEndOfFrame();
                }

                var pause = Random.Range(_minPause, _maxPause);
                t = 0f;

                while (t < pause)
                {
                    t += Time.deltaTime;

                    float ratio = t / pause;

                    if (ratio >= 1f)
                    {
                        ratio = 1f;
                    }

                    float centeredRatio = ratio * 2f - 1f;
                    float arc = 1f - centeredRatio * centeredRatio;

                    wingsTime += arc * Time.deltaTime;

                    // During the rest the phase runs at a quarter cycle per unit of wingsTime, far
                    // slower than in flight.
                    float wingsOpening = (Mathf.Sin(wingsTime * Mathf.PI * 0.5f) + 1f) * 0.5f;
                    float wingsAngle = 90 * wingsOpening;
                    var up = Quaternion.Inverse(_wingsBody.rotation) * _wingsBody.up;

                    _wingRight.localRotation = Quaternion.AngleAxis(wingsAngle, up);
                    _wingLeft.localRotation = Quaternion.AngleAxis(-wingsAngle, up);

                    yield return new WaitForEndOfFrame();
                }
            }
        }

        private void NextTargetPosition()
        {
            // Advances 1 to ceil(n/2) steps and wraps once; with 5 targets extraStep is 3, the
            // integer Random.Range gives 0 to 2, so index 4 plus 3 is 7, which wraps to 2. At
            // least one target is required.
            int extraStep = Mathf.CeilToInt(_targetPositions.Length / 2.0f);

            _currentTargetIdx += 1 + Mathf.FloorToInt(Random.Range(0, extraStep));

            if (_currentTargetIdx >= _targetPositions.Length)
            {
                _currentTargetIdx -= _targetPositions.Length;
            }

            _fromPosition = _toPosition;
            _toPosition = _targetPositions[_currentTargetIdx];
        }
    }
}
