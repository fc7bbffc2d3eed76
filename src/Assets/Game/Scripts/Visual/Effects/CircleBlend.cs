using System;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Effects
{
    /// <summary>
    /// Component for handling show/hide scene animation. Must be added to separate gameobject that parent can deactivate when render is not needed.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(SpriteRenderer))]
    public class CircleBlend : MonoBehaviour
    {
        [SerializeField]
        [Range(1, 1000)]
        int _pixelPerUnit = 100;
        [SerializeField]
        [Range(0.1f, 2f)]
        float _duration = 0.5f;
        [SerializeField]
        private ActionOnEnable _onEnable;

        Camera _camera;
        SpriteRenderer _spriteRenderer;

        Color _color;

        Vector3 _latestCameraPosition;
        float _latestOrthographicSize;

        public float Duration => _duration;

        /// <summary>
        /// Shows scene.
        /// </summary>
        /// <param name="onDone">Executed when animation is done.</param>
        public void ShowScene(Action onDone = null)
        {
            // _spriteRenderer is only assigned in OnEnable, so the object must have been enabled
            // before this runs.
            gameObject.SetActiveSafe(true);
            _color.r = _color.g = 0.5f;
            _color.b = _color.a = 0f;
            _spriteRenderer.color = _color;
            _spriteRenderer.enabled = true;
            this.ExecuteOverTime(f =>
            {
                // The tween value is used directly as alpha, so red and green stay at 0.5 and blue
                // at 0 throughout.
                _color.a = f;
                _spriteRenderer.color = _color;
            }, onDone, _duration);
        }

        /// <summary>
        /// Hides scene.
        /// </summary>
        /// <param name="onDone">Executed when animation is done.</param>
        public void HideScene(Action onDone = null)
        {
            gameObject.SetActiveSafe(true);
            _color.r = _color.g = 0.5f;
            _color.b = 0f;
            _color.a = 1f;
            _spriteRenderer.color = _color;
            _spriteRenderer.enabled = true;
            this.ExecuteOverTime(f =>
            {
                _color.a = 1f - f;
                _spriteRenderer.color = _color;
            }, onDone, _duration);
        }

        private void OnEnable()
        {
            _camera = Camera.main;
            _spriteRenderer = GetComponent<SpriteRenderer>();
            _color.r = _color.g = 0.5f;
            _color.b = _color.a = 0f;
            _spriteRenderer.color = _color;

            // Height is half the orthographic size, scaled by _pixelPerUnit / 100. With size 5 and
            // 100 pixels per unit, height is 2.5; on a 16:9 screen, width is about 4.44.
            var scale = _pixelPerUnit / 100.0f;
            var height = _camera.orthographicSize * scale / 2.0f;
            var width = (((float)Screen.width) / Screen.height) * height;
            _spriteRenderer.transform.localScale = new Vector3(width, height, 1.0f);
            _spriteRenderer.enabled = true;
            _latestOrthographicSize = _camera.orthographicSize;

            //keep the same x and y as that of the main camera, but with the same z as this object
            var newPosition = _camera.transform.position;
            // Keep this object's own depth so it stays in front of the camera rather than at its
            // z.
            newPosition.z = transform.position.z;
            transform.position = newPosition;
            _latestCameraPosition = _camera.transform.position;
            switch (_onEnable)
            {
                case ActionOnEnable.PlayShow:
                    ShowScene();
                    break;
                case ActionOnEnable.PlayHide:
                    HideScene();
                    break;
                default:
                    // With None, the sprite stays enabled but at alpha 0 until ShowScene or
                    // HideScene is called.
                    return;
            }
        }

        /// <summary>
        /// LateUpdate runs after every Update, so camera moves made this frame are followed before
        /// rendering.
        /// </summary>
        void LateUpdate()
        {
            //only update the position if the camera's position has changed.
            if (_camera.transform.position != _latestCameraPosition)
            {
                var position = _camera.transform.position;
                position.z = transform.position.z;
                transform.position = position;
                _latestCameraPosition = _camera.transform.position;
            }

            //only update the scale if the camera's orthographic size changes and it differs by a significant enough amount.
            if (Mathf.Abs(_camera.orthographicSize - _latestOrthographicSize) >= 0.0001f)
            {
                var scale = _pixelPerUnit / 100.0f;
                var height = _camera.orthographicSize * scale / 2.0f;
                var width = (((float)Screen.width) / Screen.height) * height;
                _spriteRenderer.transform.localScale = new Vector3(width, height, 1.0f);
                _latestOrthographicSize = _camera.orthographicSize;
            }
        }

        /// <summary>
        /// Picks which animation, if any, OnEnable starts each time the object is activated.
        /// </summary>
        public enum ActionOnEnable
        {
            None,
            PlayShow,
            PlayHide
        }
    }
}
