/*
 * Drives a model's idle animation each frame from two sine waves of game time: one squashes and
 * stretches every wing group, the other bobs the object up and down.
 */
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Models
{
    public class FairyModelExtension : MonoBehaviour
    {
        [SerializeField] private float _wingsSpeed = 10f;
        [SerializeField] private float _hoverSpeed = 1f;

        [SerializeField] private Transform[] _wingGroups;

        private void Update()
        {
            float wingOffset = Mathf.Sin(Time.time * Mathf.PI * _wingsSpeed) * 0.1f;

            for (int index = 0; index < _wingGroups.Length; index++)
            {
                // With the offset swinging ±0.1, x scale runs 0.85 to 1.05 while y runs 1.15 down
                // to 0.75, so the wings widen as they flatten.
                _wingGroups[index].localScale = new Vector3(0.95f + wingOffset, 0.95f - wingOffset * 2f, 1f);
            }

            // Overwrites local x and z with 0 each frame, leaving a ±0.05 bob with a period of 2 /
            // _hoverSpeed seconds.
            transform.localPosition =
                new Vector3(0, Mathf.Sin(Time.time * Mathf.PI * _hoverSpeed) * 0.05f, 0);
        }
    }
}
