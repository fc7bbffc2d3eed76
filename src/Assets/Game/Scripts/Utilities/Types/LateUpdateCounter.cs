/*
 * Shows the number of LateUpdate calls per second on the attached UintSpriteLabel. The counters
 * reset each time the component is enabled.
 */
using Assets.Game.Scripts.Visual.UI;
using UnityEngine;

namespace Assets.Game.Scripts.Utilities
{
    [RequireComponent(typeof(UintSpriteLabel))]
    public class LateUpdateCounter : MonoBehaviour
    {
        #region Fields

        private UintSpriteLabel _label;
        private uint _counter;
        private float _time;

        #endregion


        #region Unity Callbacks

        private void OnEnable()
        {
            _label = _label ?? GetComponent<UintSpriteLabel>();

            _counter = 0;
            _time = 0;
        }

        private void LateUpdate()
        {
            _time += Time.deltaTime;
            _counter++;
            if (_time >= 1)
            {
                _label.Value = _counter;
                // Carrying the extra time over keeps the one-second windows from drifting; for
                // example, 1.03 leaves 0.03 for the next window.
                _time--;
                _counter = 0;
            }
        }

        #endregion
    }
}
