/*
 * Passes two points of the final puzzle unlock animation on to listeners as events. Nothing in
 * this class calls the private handlers.
 */
using System;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Animation
{
    public class FinalPuzzleUnlockAnimationHandle : MonoBehaviour
    {
        #region Events

        public event Action ShowCollectedStars;

        public event Action Done;

        #endregion


        #region Event Handlers

        private void BeforeLookAtTheCollectedStars()
        {
            ShowCollectedStars?.Invoke();
        }

        private void Finished()
        {
            Done?.Invoke();
        }

        #endregion
    }
}
