/*
 * Loops a key graphic between a released and a pressed look while the object is enabled. Each
 * enable resets it to released and starts the loop, and each disable stops it. After the initial
 * delay and one released period, each cycle is pressed, released, then the extra delay. Any
 * duration of 0 or less skips its wait.
 */
using System.Collections;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.UI
{
    public class KeyAnimation : MonoBehaviour
    {
        [SerializeField] private float _initialDelay;
        [SerializeField] private float _delay;
        [SerializeField] private float _pressedStateDuration;
        [SerializeField] private float _releasedStateDuration;
        
        /// <summary>
        /// After OnEnable exactly one of these two objects is active at a time.
        /// </summary>
        [SerializeField] private GameObject _releasedState;
        [SerializeField] private GameObject _pressedState;

        private void OnDisable()
        {
            StopAllCoroutines();
        }

        private void OnEnable()
        {
            _releasedState.SetActiveSafe(true);
            _pressedState.SetActiveSafe(false);
            
            StartCoroutine(Animate());
        }

        private IEnumerator Animate()
        {
            if (_initialDelay > 0f)
            {
                yield return new WaitForSeconds(_initialDelay);
            }
            
            if (_releasedStateDuration > 0f)
            {
                yield return new WaitForSeconds(_releasedStateDuration);
            }

            while (true)
            {
                _releasedState.SetActiveSafe(false);
                _pressedState.SetActiveSafe(true);
                
                if (_pressedStateDuration > 0f)
                {
                    yield return new WaitForSeconds(_pressedStateDuration);
                }

                _releasedState.SetActiveSafe(true);
                _pressedState.SetActiveSafe(false);
                
                if (_releasedStateDuration > 0f)
                {
                    yield return new WaitForSeconds(_releasedStateDuration);
                }
                
                // When every wait in the cycle is skipped, the loop would never yield and the
                // engine would never get the frame back. One end-of-frame wait per pass keeps
                // frames advancing.
                if (_delay + _pressedStateDuration + _releasedStateDuration <= 0f)
                {
                    /* prevents Unity from crash :) */
                    yield return new WaitForEndOfFrame();
                }

                if (_delay > 0f)
                {
                    yield return new WaitForSeconds(_delay);
                }
            }
        }
    }
}
