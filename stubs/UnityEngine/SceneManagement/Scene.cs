// Stand-in for Unity's Scene (UnityEngine engine stand-in): a handle on a loaded scene, known by its build index.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene : IEquatable<Scene>
    {
        private readonly int _handle;

        internal Scene(int buildIndex)
        {
            _handle = buildIndex + 1;
        }

        public int handle => _handle;

        public int buildIndex => _handle - 1;

        public string name => _handle > 0 ? SceneManager.NameOf(buildIndex) : null;

        public bool isLoaded => _handle > 0 && SceneManager.IsLoaded(buildIndex);

        public bool IsValid()
        {
            return isLoaded;
        }

        public GameObject[] GetRootGameObjects()
        {
            var roots = new List<GameObject>();
            if (!isLoaded)
            {
                return roots.ToArray();
            }

            foreach (var go in GameObject.AllGameObjects)
            {
                if (go.transform.parent == null && go.SceneIndex == buildIndex)
                {
                    roots.Add(go);
                }
            }

            return roots.ToArray();
        }

        public bool Equals(Scene other)
        {
            return _handle == other._handle;
        }

        public override bool Equals(object obj)
        {
            return obj is Scene other && Equals(other);
        }

        public override int GetHashCode()
        {
            return _handle;
        }

        public static bool operator ==(Scene lhs, Scene rhs)
        {
            return lhs._handle == rhs._handle;
        }

        public static bool operator !=(Scene lhs, Scene rhs)
        {
            return lhs._handle != rhs._handle;
        }
    }
}
