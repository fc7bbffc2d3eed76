/*
 * Sways objects around their local Z axis like foliage in wind. Every enabled instance registers
 * in a shared static list. A single hidden proxy object, created on demand, drives all of them in
 * LateUpdate, updating alternate halves of the list on alternate frames. Each instance keeps the
 * rotation it had when enabled and adds a Perlin-noise offset to it. The noise is seeded from
 * world position, so neighbours sway in step.
 */
using System.Collections.Generic;
using Assets.Game.Scripts.Utilities;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Models
{
    [DisallowMultipleComponent]
    public class WindAnimation : MonoBehaviour
    {
        /// <summary>
        /// True only when _sign is exactly -1; setting it writes -1 or 1.
        /// </summary>
        public bool InvertDirection
        {
            get => _sign == -1;
            set => _sign = value ? -1 : 1;
        }

        [SerializeField]
        private int _sign = 1;
        [SerializeField]
        private float _strength = 1.0f;

        private static List<WindAnimation> _animations = new List<WindAnimation>(512);
        private static AnimationUpdateProxy _updateProxy;

        /// <summary>
        /// Base rotation captured on enable; the sway is always applied on top of it rather than
        /// accumulated.
        /// </summary>
        private Vector3 _offsetRotation;
        private float _noiseX;
        private float _noiseY;

        private void OnEnable()
        {
            _offsetRotation = transform.localEulerAngles;
            // Scaling position by 0.1 makes objects 10 units apart start one noise unit apart.
            _noiseX = transform.position.x * 0.1f;
            _noiseY = transform.position.y * 0.1f;
            _animations.Add(this);

            if(_updateProxy == null)
                 _updateProxy = new GameObject("AnimationUpdateProxy").AddComponent<AnimationUpdateProxy>();

        }


        private void OnDisable()
        {
            _animations.Remove(this);
        }

        private class AnimationUpdateProxy : MonoBehaviour
        {
            private float _windStrength;
            private int _iStart;

            private void Awake()
            {
                gameObject.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.NotEditable;
                // Wind strength is read once, when the proxy is created, and drives every
                // registered animation.
                _windStrength = GameSettings.WindStrength;
            }

            private void OnDestroy()
            {
                // Clearing the static reference lets the next OnEnable create a new proxy after
                // this one is destroyed.
                if (_updateProxy == this)
                    _updateProxy = null;
            }

            private void LateUpdate()
            {
                for (int i = _iStart; i < _animations.Count; i += 2)
                {
                    var windAnimation = _animations[i];
                    windAnimation._noiseX += Time.deltaTime * _windStrength;
                    // Moving Y at half the X rate keeps the noise path from running along a
                    // diagonal.
                    windAnimation._noiseY += Time.deltaTime * _windStrength * 0.5f;
                    var rotation = windAnimation._offsetRotation;
                    // The noise minus 0.5 is scaled by 30, giving roughly ±15 degrees times
                    // _strength, mirrored when _sign is -1.
                    rotation.z += windAnimation._sign * (Mathf.PerlinNoise(windAnimation._noiseX, windAnimation._noiseY) - 0.5f) * 30 * windAnimation._strength;
                    windAnimation.transform.localEulerAngles = rotation;
                }

                _iStart = 1 - _iStart;
            }
        }
    }
}
