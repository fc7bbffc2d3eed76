// Stand-in for Unity's Scene (UnityEngine engine stand-in): a handle on a loaded scene, known by its build index.
using System;

namespace UnityEngine.SceneManagement
{
    public struct Scene : IEquatable<Scene>
    {
        private readonly int _handle;

        internal Scene(int buildIndex)
        {
            _handle = buildIndex + 1;
        }

        public int buildIndex => _handle - 1;

        public bool isLoaded => _handle > 0 && SceneManager.IsLoaded(buildIndex);

        public bool IsValid()
        {
            return isLoaded;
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
    }
}
