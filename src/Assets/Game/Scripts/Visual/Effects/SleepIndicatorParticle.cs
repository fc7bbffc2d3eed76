/*
 * Animates one floating marker over _duration seconds from wherever it was enabled, then
 * deactivates itself so it can be spawned again.
 */
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Effects
{
    public class SleepIndicatorParticle : MonoBehaviour
    {
        #region Serialized fields

        [SerializeField]
        private float _duration;
        [SerializeField]
        private Vector2 _area;
        [SerializeField]
        private float _angle;
        [SerializeField]
        private bool _orientationRight;

        #endregion


        #region Private fields

        private Vector3 _offset;
        private float _t;
        private float _sign;

        #endregion

        #region Monobehaviour callbacks

        private void OnEnable()
        {
            // The start point is the world position at enable time, so a spawner must place the
            // object before activating it.
            _offset = transform.position;
            _t = 0;
            _sign = _orientationRight ? 1 : -1;
        }

        private void LateUpdate()
        {
            _t += Time.deltaTime;
            if (_t > _duration)
            {
                gameObject.SetActive(false);
                return;
            }
            float t = _t / _duration;
            // f follows a sine arc that is 0 at both ends and 1 at the midpoint. The marker swings
            // out sideways and grows, then swings back and shrinks, while rising linearly by
            // _area.y. At t = 0.5 it sits _area.x to the side and _area.y/2 up, at full scale.
            float f = Mathf.Sin(t * Mathf.PI);

            transform.position = _offset + new Vector3(_sign * _area.x * f, _area.y * t);
            transform.localScale = Vector3.one * f;
            // Tilt sweeps from -_angle/2 to +_angle/2; _sign mirrors both the tilt and the
            // sideways motion.
            transform.eulerAngles = new Vector3(0, 0, _sign * (t * _angle - _angle / 2));
        }
        #endregion
    }
}
