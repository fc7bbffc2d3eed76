/*
 * Links a pooled object to its pool and to its IPoolableGameObject components. Setup caches the
 * components once. Take marks the object in use and calls Init on each component, passing itself
 * as the IStorable. Store does nothing unless the object is in use; otherwise it deactivates the
 * object, calls Deinit and hands it back through Return.
 */
using UnityEngine;

namespace Assets.Utilities.Pool
{
    /// <summary>
    /// Added by <see cref="GameObjectsPool"/> to each object it creates.
    /// </summary>
    [AddComponentMenu("")]
    [DisallowMultipleComponent]
    internal sealed class PooledGameObject : MonoBehaviour, IStorable
    {
        private GameObjectsPool _pool;
        private IPoolableGameObject[] _poolableGameObjects;

        public bool InUse { get; private set; }

        public void Setup(GameObjectsPool pool)
        {
            _pool = pool;
            // Cached once at creation, so components added later never get Init or Deinit.
            _poolableGameObjects = GetComponents<IPoolableGameObject>();
        }

        public void Take()
        {
            InUse = true;
            for (int i = 0; i < _poolableGameObjects.Length; i++)
            {
                _poolableGameObjects[i].Init(this);
            }
        }

        public void Store()
        {
            if (!InUse)
            {
                return;
            }

            InUse = false;
            gameObject.SetActive(false);
            for (int i = 0; i < _poolableGameObjects.Length; i++)
            {
                _poolableGameObjects[i].Deinit();
            }

            _pool.Return(this);
        }
    }
}
