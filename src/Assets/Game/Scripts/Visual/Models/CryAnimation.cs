/*
 * Animates two teardrop transforms every frame along one local path from _dropStart to _dropEnd.
 * The path loops with period _dropStartToEndMoveDuration. The left drop is mirrored in x, and the
 * right drop runs half a loop out of phase with it. Each drop is skipped while it is inactive in
 * the hierarchy.
 */
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Models
{ 
    public class CryAnimation : MonoBehaviour
    {
        [SerializeField]
        private float _rotationAngle = 15;

        [Space]
        [SerializeField]
        Transform _leftDrop = null;
        [SerializeField]
        Transform _rightDrop = null;
        [SerializeField]
        Vector3 _dropStart = Vector3.zero;
        [SerializeField]
        Vector3 _dropEnd = Vector3.zero;
        [SerializeField]
        float _dropStartToEndMoveDuration = 0;

        /// <summary>
        /// Random phase picked once in Awake from 0 to the duration, so separate crying models do
        /// not shed drops in step.
        /// </summary>
        float _slimeDropsTimeOffset = 0;

        void Awake()
        {
            _slimeDropsTimeOffset = UnityEngine.Random.Range(0, _dropStartToEndMoveDuration);
        }

        void LateUpdate()
        {
            if(_leftDrop.gameObject.activeInHierarchy)
            {
                // t is the loop phase in [0, 1): time plus offset, wrapped by the duration and
                // then normalized. The duration must be above zero, or the modulo and division
                // give NaN.
                float t = ((Time.time + _slimeDropsTimeOffset) % _dropStartToEndMoveDuration) / _dropStartToEndMoveDuration;
                float r = t * 2 - 1;
                // a is a parabola over the loop: 0 at t = 0, peaking at 1 at t = 0.5. For example,
                // t = 0.25 gives r = -0.5 and a = 0.75. It bows the path sideways by up to 0.01.
                // Through the 1.5 factor it also reaches full scale once a ≥ 2/3, and shrinks to
                // zero at the loop ends.
                float a = 1 - r * r;
                Vector3 slimeDropPosition = Vector3.Lerp(_dropStart, _dropEnd, t);
                // Negating x mirrors the left drop across the local y axis, so both drops share
                // one start/end pair.
                slimeDropPosition.x = -(slimeDropPosition.x + a * 0.01f);
                _leftDrop.localPosition = slimeDropPosition;
                _leftDrop.localRotation = Quaternion.AngleAxis(t * _rotationAngle, Vector3.forward);
                _leftDrop.localScale = Vector3.one * Mathf.Clamp01(a * 1.5f);
            }

            if(_rightDrop.gameObject.activeInHierarchy)
            {
                // Adding half the duration puts the right drop half a loop ahead, so it is at its
                // largest while the left one is at a loop end.
                float t = ((Time.time + _slimeDropsTimeOffset + _dropStartToEndMoveDuration / 2) % _dropStartToEndMoveDuration) / _dropStartToEndMoveDuration;
                float r = t * 2 - 1;
                float a = 1 - r * r;
                Vector3 slimeDropPosition = Vector3.Lerp(_dropStart, _dropEnd, t);
                slimeDropPosition.x = slimeDropPosition.x + a * 0.01f;
                _rightDrop.localPosition = slimeDropPosition;
                // The negative angle tilts this drop opposite to the left one.
                _rightDrop.localRotation = Quaternion.AngleAxis(-t * _rotationAngle, Vector3.forward);
                _rightDrop.localScale = Vector3.one * Mathf.Clamp01(a * 1.5f);
            }
        }
    }
}
