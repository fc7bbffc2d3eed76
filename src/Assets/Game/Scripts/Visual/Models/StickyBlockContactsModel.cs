/*
 * Stretches four contact sprites so that each one spans the gap between its block and a linked
 * transform. Init measures the starting gap from each side's grid occupant, picks the dominant
 * axis and shows the sprite. Update then rescales that one axis by the ratio of the current gap to
 * the starting gap, and Deinit hides the sprite and stops the updates. Contact is a plain
 * serializable class rather than a MonoBehaviour, so its Update runs only when some other code
 * calls it.
 */
using System;
using Assets.Game.Scripts.GameLogic;
using Assets.Game.Scripts.PuzzleSystem;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Models
{
    public class StickyBlockContactsModel : MonoBehaviour
    {
        [SerializeField] private Contact _up;
        [SerializeField] private Contact _down;
        [SerializeField] private Contact _left;
        [SerializeField] private Contact _right;

        public Contact Up => _up;
        public Contact Down => _down;
        public Contact Left => _left;
        public Contact Right => _right;

        [Serializable]
        public class Contact

        {
            [SerializeField] private SpriteRenderer _target;
            /// <summary>
            /// When true, the stretch is written to the local axis across the gap direction instead
            /// of the one along it.
            /// </summary>
            [SerializeField] private bool _swapXy;

            private Transform _secondPositionHandle;
            private bool _horizontalOriented;
            private Vector3 _scale;
            private float _size;
            private float _sizeDiffScale;
            private float _initialDistance;
            private bool _initialized;

            public void Init(Transform secondPositionHandle)
            {
                _secondPositionHandle = secondPositionHandle;

                // Both ends are measured as the cell occupant's transform position plus the local
                // offset, not as the sprite's own world position.
                Vector2 firstPosition = _target.GetComponentInParent<IClusterable>().Cell.Occupant.Behaviour.transform.position +
                                        _target.transform.localPosition;

                Vector2 secondPosition = _secondPositionHandle.GetComponentInParent<IClusterable>().Cell.Occupant.Behaviour.transform.position +
                                         _secondPositionHandle.localPosition;

                Vector2 dir = secondPosition - firstPosition;

                // Ties count as vertical: with dir (1, 1) the size is taken from size.y.
                if (Mathf.Abs(dir.x) > Mathf.Abs(dir.y))
                {
                    _horizontalOriented = true;
                    _size = _target.size.x;
                }
                else
                {
                    _horizontalOriented = false;
                    _size = _target.size.y;
                }

                // Reset so that the axis not being stretched stays at 1, even if the orientation
                // changed since the last Init.
                _scale = Vector3.one;

                _initialDistance = Vector2.Distance(firstPosition, secondPosition);

                // Combined with the division by _size in Update, the size cancels out, so the
                // applied scale is just currentDist / _initialDistance. For example, an initial
                // distance of 1 and a current distance of 1.5 give a scale of 1.5.
                _sizeDiffScale = _size / _initialDistance;

                _target.gameObject.SetActive(true);

                _initialized = true;
            }

            public void Deinit()
            {
                _target.gameObject.SetActive(false);
                _secondPositionHandle = null;
                _initialized = false;
            }

            /// <summary>
            /// Returns at once before Init or after Deinit, so it can be called every frame whether
            /// or not a contact is linked.
            /// </summary>
            public void Update()
            {
                if (_initialized == false)
                {
                    return;
                }

                // Unlike Init, this reads the live world positions, so the sprite keeps following
                // both ends while they move.
                Vector2 pos1 = _target.transform.position;
                Vector2 pos2 = _secondPositionHandle.position;

                float currentDist = Vector2.Distance(pos1, pos2);

                if (_horizontalOriented)
                {
                    if (_swapXy)
                    {
                        _scale.y = currentDist * _sizeDiffScale / _size;
                    }
                    else
                    {
                        _scale.x = currentDist * _sizeDiffScale / _size;
                    }
                }
                else
                {
                    if (_swapXy)
                    {
                        _scale.x = currentDist * _sizeDiffScale / _size;
                    }
                    else
                    {
                        _scale.y = currentDist * _sizeDiffScale / _size;
                    }
                }

                _target.transform.localScale = _scale;
            }
        }
    }
}
