/*
 * Keeps the storable given to Init and calls its Store at once; Deinit does nothing.
 */
using Assets.Utilities.Pool;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Models
{
    public class FrozenIndicator : MonoBehaviour, IPoolableGameObject
    {
        private IStorable _storable;

        public void Init(IStorable storable)
        {
            _storable = storable;
            _storable.Store();
        }

        public void Deinit()
        {
        }
    }
}
