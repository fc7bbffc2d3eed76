/*
 * Slides a menu button down into its resting place on show and up off screen on hide, using
 * ExecuteOverTime with eased curves. Init records the resting local position once and parks the
 * button _yOffScreen above it. _initialized stops a later call from recording the parked spot as
 * the rest. Show stores its callback before activating because the slide-in starts from OnEnable.
 */
using System;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.UI
{
    [RequireComponent(typeof(Animator))]
    public class MainMenuButton : CustomButton
    {
        [SerializeField] private float _yOffScreen = 0.8f;
        [SerializeField] [Range(0.01f, 1f)] private float _fadeDuration = 0.3f;

        private Vector3 _offset;
        private bool _initialized;
        
        private Action _onShowAnimationFinished;

        public void Show(Action done = null)
        {
            if (gameObject.activeInHierarchy)
            {
                return;
            }

            if (!_initialized)
            {
                Init();
            }
            
            StopAllCoroutines();

            _onShowAnimationFinished = done;
            transform.localPosition = _offset + new Vector3(0, _yOffScreen, 0);
            gameObject.SetActive(true);
        }
        
        public void Hide()
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            if (!_initialized)
            {
                Init();
            }
            
            StopAllCoroutines();

            this.ExecuteOverTime(f =>
            {
                // The curve 1-(f-1)² rises from 0 to 1, leaving fast and slowing near the top. At
                // f = 0.5 the button is 0.75 of the way up.
                var p = 1 - (f - 1) * (f - 1);
                transform.localPosition = _offset + new Vector3(0, p * _yOffScreen, 0);
            }, () =>
            {
                gameObject.SetActiveSafe(false);
            }, _fadeDuration);
        }

        protected override void Awake()
        {
            base.Awake();

            if (!_initialized)
            {
                Init();
            }
        }

        private void OnEnable()
        {
            this.ExecuteOverTime(f =>
            {
                // (f-1)² falls from 1 to 0, so the button starts at the parked spot and eases into
                // _offset; at f = 0.5 a quarter of the offset remains. The stored callback runs
                // when the slide ends.
                var p = (f - 1) * (f - 1);
                transform.localPosition = _offset + new Vector3(0, p * _yOffScreen, 0);
            }, _onShowAnimationFinished, _fadeDuration);
        }

        private void Init()
        {
            _offset = transform.localPosition;
            transform.localPosition = _offset + new Vector3(0, _yOffScreen, 0);
            _initialized = true;
        }
    }
}
