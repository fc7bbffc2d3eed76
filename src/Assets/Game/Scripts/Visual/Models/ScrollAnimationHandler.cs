/*
 * Exposes a Finished flag that is cleared each time the component is enabled and set once
 * AnimationFinished is called.
 */
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Models
{
    public class ScrollAnimationHandler : MonoBehaviour
    {
        public bool Finished { get; private set; }

        public void AnimationFinished()
        {
            Finished = true;
        }

        private void OnEnable()
        {
            Finished = false;
        }
    }
}
