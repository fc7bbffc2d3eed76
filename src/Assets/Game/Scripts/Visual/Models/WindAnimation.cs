using System.Collections.Generic;
using Assets.Game.Scripts.Utilities;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Models
{
    [DisallowMultipleComponent]
    public class WindAnimation : MonoBehaviour
    {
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

        private Vector3 _offsetRotation;
        private float _i;
        private float _j;

        private void OnEnable()
        {
            _offsetRotation = transform.localEulerAngles;
            _i = transform.position.x * 0.1f;
            _j = transform.position.y * 0.1f;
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
                _windStrength = GameSettings.WindStrength;
            }

            private void OnDestroy()
            {
                if (_updateProxy == this)
                    _updateProxy = null;
            }

            private void LateUpdate()
            {
                for (int i = _iStart; i < _animations.Count; i += 2)
                {
                    var iAnim = _animations[i];
                    iAnim._i += Time.deltaTime * _windStrength;
                    iAnim._j += Time.deltaTime * _windStrength * 0.5f;
                    var rot = iAnim._offsetRotation;
                    rot.z += iAnim._sign * (Mathf.PerlinNoise(iAnim._i, iAnim._j) - 0.5f) * 30 * iAnim._strength;
                    iAnim.transform.localEulerAngles = rot;
                }

                _iStart = 1 - _iStart;
            }
        }
    }
}
