/*
 * Turns on a set of particle objects and reports the end of the thumb-up animation through Done.
 * Both public methods are called from outside this class.
 */
using System;
using UnityEngine;
using GameObjectExtension = Assets.Utilities.Types.Extensions.GameObjectExtension;

namespace Assets.Game.Scripts.Visual.Animation
{
    public class ThumbUpEventHandler : MonoBehaviour
    {
        #region Fields

        [SerializeField]
        private GameObject[] _particlesToEnable;

        #endregion


        #region Events

        /// <summary>
        /// Starts with an empty delegate, so Done() can be called without a null check even when
        /// nothing has subscribed.
        /// </summary>
        public event Action Done = () => { };

        #endregion


        #region API Methods

        public void TriggerParticles()
        {
            for (var i = 0; i < _particlesToEnable.Length; i++)
            {
                GameObjectExtension.SetActiveSafe(_particlesToEnable[i], true);
            }
        }

        public void Finished()
        {
            Done();
        }

        #endregion
    }
}
