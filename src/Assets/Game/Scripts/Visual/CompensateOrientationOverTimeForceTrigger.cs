using UnityEngine;

namespace Assets.Game.Scripts.Visual
{
    /// <summary>
    /// Set force to CompensateOrientationOverTime scripts on enable.
    /// </summary>
    public class CompensateOrientationOverTimeForceTrigger : MonoBehaviour
    {
        /// <summary>Strength to be applied to target points</summary>
        [SerializeField] private float _strength = 1f;

        private void OnEnable()
        {
            CompensateOrientationOverTime.SetForce(transform.position, _strength);
        }
    }
}
