/*
 * Shows frames per second on the attached UintSpriteLabel by counting frame ends in a coroutine
 * that runs while the component is enabled.
 */
using System.Collections;
using Assets.Game.Scripts.Visual.UI;
using UnityEngine;

namespace Assets.Game.Scripts.Utilities
{
    [RequireComponent(typeof(UintSpriteLabel))]
    public class FpsCounter : MonoBehaviour
    {
        #region Fields

        private UintSpriteLabel _label;

        #endregion


        #region Unity Callbacks

        private void OnDisable()
        {
            // Stopping here pairs with OnEnable starting a new coroutine, so only one runs, and
            // its counters restart at zero.
            StopAllCoroutines();
        }

        private void OnEnable()
        {
            _label = _label ?? GetComponent<UintSpriteLabel>();
            StartCoroutine(Observe());
        }

        #endregion


        #region Methods

        private IEnumerator Observe()
        { 
            var counter = 0u;
            var time = 0f;

            while (true)
            {
                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
                counter++;
                if (time >= 1)
                {
                    _label.Value = counter;
                    // Subtracting one second keeps the overshoot. If time reaches 1.02, the next
                    // window starts at 0.02.
                    time--;
                    counter = 0;
                }
            }
        }

        #endregion
    }
}
