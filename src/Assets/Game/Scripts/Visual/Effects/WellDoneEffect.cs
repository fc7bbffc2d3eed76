/*
 * Shows a "well done" overlay: a hand animator, a flower outline and two particle groups. Play
 * turns them on after _startDelay, and after _duration it calls the caller's callback once the
 * hand's ThumbUpEventHandler has raised Done. Hide turns them off again. While the object lives,
 * camera zoom changes from CameraDirector re-center the hand and outline on the camera and pin the
 * particles to the bottom corners. All four are scaled in proportion to the zoom.
 */
using Assets.Game.Scripts.Visual.Animation;
using Assets.Utilities.Types;
using Assets.Utilities.Types.Extensions;
using System;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Effects
{
    public class WellDoneEffect : MonoBehaviour
    {
        #region Serialized Fields
        [SerializeField]
        private bool _playOnEnable;
        [SerializeField]
        private int _referenceOrthographicSize = 4;
        [SerializeField]
        private Animator _hand;
        [SerializeField]
        private Animator _flowerOutline;
        [SerializeField]
        private Transform _particlesLeft;
        [SerializeField]
        private Transform _particlesRight;
        [SerializeField]
        private float _startDelay = 0.25f;
        [SerializeField]
        private float _duration = 2f;
        [SerializeField]
        private bool _useReferenceOrthographicSize;
        [SerializeField]
        private Vector2 _offset;
        #endregion

        #region Private fields
        private Camera _mainCamera;
        private float _zoomScale;
        /// <summary>
        /// Scales captured in Awake; UpdateOffset multiplies these bases rather than the current
        /// scales, so repeated zoom changes do not compound.
        /// </summary>
        private Vector3 _handOffsetScale;
        private Vector3 _flowerOutlineOffsetScale;
        private Vector3 _particlesLeftOffsetScale;
        private Vector3 _particlesRightOffsetScale;
        /// <summary>
        /// Starts true so nothing waits before the first Play. Play sets it false, and the hand's
        /// Done event or OnDisable sets it true.
        /// </summary>
        private bool _animationIsFinished = true;
        #endregion

        #region Public Methods
        /// <summary>
        /// Done is not called until _duration has passed after the parts appear. If the hand has
        /// not finished by then, done is handed to ExecuteIfTrue together with a check of the same
        /// flag.
        /// </summary>
        public void Play(Action done)
        {
            _animationIsFinished = false;
            this.ExecuteWithDelay(() =>
            {
                _hand.gameObject.SetActiveSafe(true);
                _flowerOutline.gameObject.SetActiveSafe(true);
                _particlesLeft.gameObject.SetActiveSafe(true);
                _particlesRight.gameObject.SetActiveSafe(true);
                this.ExecuteWithDelay(() => {
                    if (_animationIsFinished)
                    {
                        done?.Invoke();
                    }
                    else
                    {
                        this.ExecuteIfTrue(done, () => { return _animationIsFinished; });
                    }

                }, _duration);
            }, _startDelay);
        }

        public void Hide()
        {
            _hand.gameObject.SetActiveSafe(false);
            _flowerOutline.gameObject.SetActiveSafe(false);
            _particlesLeft.gameObject.SetActiveSafe(false);
            _particlesRight.gameObject.SetActiveSafe(false);
        }
        #endregion

        #region MonoBehaviour Methods
        /// <summary>
        /// Caches the authored scales before any zoom change can overwrite them, and subscribes to
        /// the hand's Done event for the lifetime of the component.
        /// </summary>
        private void Awake()
        {
            _handOffsetScale = _hand.transform.localScale;
            _flowerOutlineOffsetScale = _flowerOutline.transform.localScale;
            _particlesLeftOffsetScale = _particlesLeft.transform.localScale;
            _particlesRightOffsetScale = _particlesRight.transform.localScale;

            _hand.GetComponent<ThumbUpEventHandler>().Done += () =>
            {
                _animationIsFinished = true;
            };
        }

        /// <summary>
        /// Marks the animation finished on disable, so a waiting callback is not held back by an
        /// animation that was cut off.
        /// </summary>
        private void OnDisable()
        {
            _animationIsFinished = true;
        }

        private void OnEnable()
        {
            if (_playOnEnable)
            {
                Play(null);
            }
        }

        /// <summary>
        /// Subscribes only when the main camera carries a CameraDirector; without one, positions
        /// and scales stay as authored.
        /// </summary>
        private void Start()
        {
            _mainCamera = Camera.main;

            CameraDirector camDirector = _mainCamera.GetComponent<CameraDirector>();
            if (camDirector != null)
            {
                camDirector.OrthographicSizeChanged += UpdateOffset;
            }
        }

        private void OnDestroy()
        {
            // _mainCamera is only assigned in Start, so it is checked before its CameraDirector is
            // looked up to unsubscribe.
            CameraDirector camDirector = _mainCamera != null ? _mainCamera.GetComponent<CameraDirector>() : null;
            if (camDirector != null)
            {
                camDirector.OrthographicSizeChanged -= UpdateOffset;
            }
        }
        #endregion

        #region Private Methods
        private void UpdateOffset(float activeOrthographicSize, float defaultOrthographicSize)
        {
            if (_useReferenceOrthographicSize)
            {
                defaultOrthographicSize = _referenceOrthographicSize;
            }

            // With _useReferenceOrthographicSize set, zoom is measured against the fixed
            // reference: an active size of 6 against 4 gives a scale of 1.5.
            _zoomScale = activeOrthographicSize / defaultOrthographicSize;

            // The orthographic size is half the view height, and multiplying by the aspect ratio
            // gives half the width. At size 6 on a 1920x1080 screen that is about 10.67, and an
            // _offset.x of 1 at zoom 1.5 leaves about 9.17.
            var xDistance = activeOrthographicSize / Screen.height * Screen.width - _offset.x * _zoomScale;
            var yDistance = activeOrthographicSize - _offset.y * _zoomScale;

            var position = _mainCamera.transform.position;
            // The hand and outline follow the camera's x and y but keep their own z, so their draw
            // depth is unchanged.
            _hand.transform.position = _hand.transform.position.SetXyKeepZ(position);
            _flowerOutline.transform.position = _flowerOutline.transform.position.SetXyKeepZ(position);

            _particlesLeft.transform.position = new Vector3(position.x - xDistance, position.y - yDistance, _particlesLeft.transform.position.z);
            _particlesRight.transform.position = new Vector3(position.x + xDistance, position.y - yDistance, _particlesRight.transform.position.z);

            // Z scale is forced to 1 rather than taken from the cached base.
            _hand.transform.localScale = new Vector3(_handOffsetScale.x * _zoomScale, _handOffsetScale.y * _zoomScale, 1);
            _flowerOutline.transform.localScale = new Vector3(_flowerOutlineOffsetScale.x * _zoomScale, _flowerOutlineOffsetScale.y * _zoomScale, 1);
            _particlesLeft.transform.localScale = new Vector3(_particlesLeftOffsetScale.x * _zoomScale, _particlesLeftOffsetScale.y * _zoomScale, 1);
            _particlesRight.transform.localScale = new Vector3(_particlesRightOffsetScale.x * _zoomScale, _particlesRightOffsetScale.y * _zoomScale, 1);
        }
        #endregion
    }
}
