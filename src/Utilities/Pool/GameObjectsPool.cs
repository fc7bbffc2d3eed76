/*
 * Keeps instances of one prefab for reuse. Create clones the prefab and adds a PooledGameObject
 * that points back to this pool. Get moves an object from the stored list to the in-use list and
 * lets its components initialise, and the object's own Store calls Return to move it back.
 * StoreAll stores everything in use at once, and stored objects wait inactive under the given
 * parent.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Utilities.Pool
{
    public class GameObjectsPool
    {
        private readonly GameObject _prefab;
        private readonly Transform _parent;
        private readonly List<PooledGameObject> _stored;
        private readonly List<PooledGameObject> _inUse;
        private Transform _spawnRoot;

        public GameObjectsPool(GameObject prefab, Transform parent, int initialCount)
        {
            _prefab = prefab;
            _parent = parent;
            _stored = new List<PooledGameObject>(initialCount);
            _inUse = new List<PooledGameObject>(initialCount);

            for (int i = 0; i < initialCount; i++)
            {
                _stored.Add(Create());
            }
        }

        /// <summary>
        /// Takes a stored object (or a new one), calls Init on its <see cref="IPoolableGameObject"/>s and activates it if asked to.
        /// </summary>
        public GameObject Get(bool active = false)
        {
            PooledGameObject item = null;
            // Loops because a stored object may have been destroyed elsewhere. Unity's null check
            // then skips it and tries the next one, and Create makes a fresh object if none is
            // left.
            while (item == null && _stored.Count > 0)
            {
                item = _stored[_stored.Count - 1];
                _stored.RemoveAt(_stored.Count - 1);
            }

            if (item == null)
            {
                item = Create();
            }

            _inUse.Add(item);
            item.Take();
            if (active)
            {
                item.gameObject.SetActive(true);
            }

            return item.gameObject;
        }

        public void StoreAll()
        {
            // Copied first because each Store calls Return, which removes the item from _inUse
            // during the loop.
            PooledGameObject[] inUse = _inUse.ToArray();
            for (int i = 0; i < inUse.Length; i++)
            {
                if (inUse[i] != null)
                {
                    inUse[i].Store();
                }
            }

            // Drops entries whose objects were destroyed while in use, since those never call
            // Return.
            _inUse.RemoveAll(item => item == null);
        }

        internal void Return(PooledGameObject item)
        {
            _inUse.Remove(item);
            _stored.Add(item);
        }

        private PooledGameObject Create()
        {
            // Cloned under an inactive root, so that a pooled object neither wakes up nor runs OnEnable until it is used.
            if (_spawnRoot == null)
            {
                var root = new GameObject(_prefab.name + " (pool)");
                root.SetActive(false);
                _spawnRoot = root.transform;
                _spawnRoot.SetParent(_parent, false);
            }

            GameObject go = Object.Instantiate(_prefab, _spawnRoot);
            go.SetActive(false);
            go.transform.SetParent(_parent, false);

            var item = go.AddComponent<PooledGameObject>();
            item.Setup(this);
            return item;
        }
    }
}
