/*
 * Draws a dotted line between two points. Place moves this object to the start point and lays
 * copies of one particle along the segment, each rotated to face the end. LateUpdate then pulses
 * each dot's color, alpha and scale every frame. Dots only animate once Place has taken its path
 * for three or more steps.
 */
using System.Collections.Generic;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.UI
{
    public class PuzzleDependencyLink : MonoBehaviour
    {
        [SerializeField] private Gradient _colors;
        [SerializeField] private GameObject _particle;
        [SerializeField] private float _distanceBetweenDots;

        private List<SpriteRenderer> _dots;

        public void Place(Vector3 from, Vector3 to)
        {
            if (_particle == null)
                return;

            // Set same z
            from.z = to.z = _particle.transform.position.z;
            transform.position = from;

            // Calc the distance
            var distance = Vector3.Distance(from, to);
            // Too close to show anything
            if (distance < _distanceBetweenDots * 2)
            {
                _particle.gameObject.SetActiveSafe(false);
                return;
            }

            // Passing the check above means distance is at least two spacings, so dotCount is at
            // least 2 here; for example, distance 5 with spacing 2 gives 2.
            var dotCount = Mathf.FloorToInt(distance / _distanceBetweenDots);
            // Too close to show anything
            if (dotCount < 2)
            {
                _particle.gameObject.SetActiveSafe(false);
                return;
            }
            // Only single particle fit
            if (dotCount == 2)
            {
                _particle.transform.position = (from + to) / 2;
                _particle.gameObject.SetActiveSafe(true);
                return;
            }

            // Calc rotation
            var up = (to - from).normalized;
            // Vector3.Angle is unsigned, so a direction with a rightward part is mirrored to 360
            // minus the angle, which makes the z rotation turn the dot's up toward the target;
            // pointing right gives 270.
            var angle = Vector3.Angle(Vector3.up, up);
            if (Vector3.Dot(up, Vector3.right) > 0)
                angle = 360 - angle;

            _dots = new List<SpriteRenderer>(32);

            // Position each dot
            var step = (to - from) / dotCount;
            _particle.transform.localPosition = step * 2;
            _particle.transform.localRotation = Quaternion.AngleAxis(angle, Vector3.forward);
            _particle.transform.localScale = new Vector3(1.25f, 2.5f, 1f);
            _particle.gameObject.SetActiveSafe(true);
            _dots.Add(_particle.GetComponentInChildren<SpriteRenderer>());
            // Dots fill steps 2 through dotCount minus 2 and leave both ends clear; dotCount 6
            // yields dots at steps 2, 3 and 4.
            for (var i = 3; i < dotCount - 1; i++)
            {
                var dot = Instantiate(_particle.gameObject, transform);
                dot.transform.localPosition = step * i;
                dot.transform.localRotation = Quaternion.AngleAxis(angle, Vector3.forward);
                dot.transform.localScale = new Vector3(1.25f, 2.5f, 1f);
                dot.SetActiveSafe(true);

                _dots.Add(dot.GetComponentInChildren<SpriteRenderer>());
            }
        }

        private void LateUpdate()
        {
            if (_dots == null)
                return;

            for (var i = 0; i < _dots.Count; i++)
            {
                // k runs from 0 to 1 and repeats each second, offset by the dot's index so that a
                // pulse travels along the line.
                var k = 1f - Mathf.Abs(Mathf.Sin(i - Time.time * Mathf.PI));
                var color = _colors.Evaluate(k);
                color.a = k;
                _dots[i].color = color;
                _dots[i].transform.localScale = new Vector3(k, k, 1);
            }
        }
    }
}
