#pragma warning disable 0649
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Utilities.Pool
{
    /// <summary>
    /// Pools by name: the ones set up on the component in the scene (e.g. "SleepIndicator"), and the ones added from code.
    /// </summary>
    [DisallowMultipleComponent]
    public class PoolManager : MonoBehaviour
    {
        private static PoolManager _instance;

        [SerializeField]
        private NamedPoolSetup[] _pools;

        private Dictionary<string, GameObjectsPool> _poolsByName;

        [Serializable]
        private struct NamedPoolSetup
        {
            public string Name;
            public GameObject Prefab;
            public int Count;
        }

        public static PoolManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<PoolManager>();
                }

                if (_instance == null)
                {
                    _instance = new GameObject(nameof(PoolManager)).AddComponent<PoolManager>();
                }

                return _instance;
            }
        }

        public GameObjectsPool this[string name] => PoolsByName.TryGetValue(name, out GameObjectsPool pool) ? pool : null;

        /// <summary>
        /// Creates a pool and registers it under the name (a pool added earlier under the same name is replaced).
        /// </summary>
        public GameObjectsPool Add(GameObject prefab, string name, int initialCount, Transform parent)
        {
            var pool = new GameObjectsPool(prefab, parent, initialCount);
            PoolsByName[name] = pool;
            return pool;
        }

        // Built on first use too: another object's Awake may ask for a pool before this Awake has run.
        private Dictionary<string, GameObjectsPool> PoolsByName
        {
            get
            {
                if (_poolsByName != null)
                {
                    return _poolsByName;
                }

                _poolsByName = new Dictionary<string, GameObjectsPool>();
                if (_pools != null)
                {
                    for (int i = 0; i < _pools.Length; i++)
                    {
                        _poolsByName[_pools[i].Name] = new GameObjectsPool(_pools[i].Prefab, transform, _pools[i].Count);
                    }
                }

                return _poolsByName;
            }
        }

        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }

            _ = PoolsByName;
        }
    }
}
#pragma warning restore 0649
