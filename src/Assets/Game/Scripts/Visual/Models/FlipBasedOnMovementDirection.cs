/*
 * Turns a model to face its horizontal movement. Start records each listed transform's local x and
 * the starting position. LateUpdate then compares against last frame's position, flipping sprites
 * and mirroring those x offsets.
 */
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Models
{
    public class FlipBasedOnMovementDirection : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer[] _spritesToFlip;
        [SerializeField] private Transform[] _xToInvert;
        private float[] _xValues;

        private Vector3 _lastPosition;

        private void Start()
        {
            _xValues = new float[_xToInvert.Length];

            for (int i = 0; i < _xToInvert.Length; i++)
            {
                // These baselines are the rightward layout; they are multiplied by ±1 later.
                _xValues[i] = _xToInvert[i].localPosition.x;
            }

            _lastPosition = transform.position;
        }

        private void LateUpdate()
        {
            // Moves of 0.001 or less keep the current facing, so standing still holds the last
            // direction.
            if (Mathf.Abs(_lastPosition.x - transform.position.x) > 0.001f)
            {
                float sign = Mathf.Sign(transform.position.x - _lastPosition.x);

                bool value = sign < 0;
                for (int i = 0; i < _spritesToFlip.Length; i++)
                {
                    _spritesToFlip[i].flipX = value;
                }

                for (int i = 0; i < _xToInvert.Length; i++)
                {
                    Vector3 localPosition = _xToInvert[i].localPosition;
                    // Sign is ±1 here, so a baseline x of 0.3 becomes -0.3 when moving left.
                    _xToInvert[i].localPosition =
                        new Vector3(_xValues[i] * sign, localPosition.y, localPosition.z);
                }
            }

            _lastPosition = transform.position;
        }
    }
}
