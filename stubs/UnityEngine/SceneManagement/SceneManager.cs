// Stand-in for Unity's SceneManager (UnityEngine engine stand-in): a scene is what the builder the host registered for
// its build index creates; loading runs the builder on a following frame, unloading destroys the scene's root objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        #region Fields

        private static readonly Dictionary<int, Action> _builders = new Dictionary<int, Action>();
        private static readonly List<int> _loaded = new List<int> { 0 };
        private static int _active;

        #endregion


        #region API

        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            return new Scene(IsLoaded(buildIndex) ? buildIndex : -1);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!_builders.TryGetValue(sceneBuildIndex, out var builder))
            {
                Debug.LogError($"Scene with build index: {sceneBuildIndex} couldn't be loaded because it has not been added to the build settings");
                return null;
            }

            var operation = new AsyncOperation();
            PendingOperations.Add(() =>
            {
                try
                {
                    Load(sceneBuildIndex, mode, builder);
                }
                finally
                {
                    operation.Complete();
                }

                return true;
            });
            return operation;
        }

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex)
        {
            if (!IsLoaded(sceneBuildIndex))
            {
                Debug.LogError("Scene to unload is invalid");
                return null;
            }

            if (_loaded.Count == 1)
            {
                Debug.LogError("Unloading the last loaded scene is not supported");
                return null;
            }

            var operation = new AsyncOperation();
            PendingOperations.Add(() =>
            {
                Unload(sceneBuildIndex);
                operation.Complete();
                return true;
            });
            return operation;
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go == null)
            {
                throw new ArgumentException("gameObject is null");
            }

            if (!scene.IsValid())
            {
                throw new ArgumentException("Invalid scene");
            }

            if (go.transform.parent != null)
            {
                Debug.LogError("Gameobject is not a root in a scene");
                return;
            }

            go.SceneIndex = scene.buildIndex;
        }

        #endregion


        #region Stand-in

        internal static bool IsLoaded(int buildIndex)
        {
            return _loaded.Contains(buildIndex);
        }

        internal static void Register(int buildIndex, Action builder)
        {
            _builders[buildIndex] = builder;
        }

        /// <summary>Makes the scene the only loaded and the active one; objects created from now on belong to it.</summary>
        internal static void SetMain(int buildIndex)
        {
            foreach (var go in GameObject.AllGameObjects)
            {
                if (go.transform.parent == null && _loaded.Contains(go.SceneIndex))
                {
                    go.SceneIndex = buildIndex;
                }
            }

            _loaded.Clear();
            _loaded.Add(buildIndex);
            _active = buildIndex;
            GameObject.CurrentSceneIndex = buildIndex;
        }

        internal static void Clear()
        {
            _builders.Clear();
            _loaded.Clear();
            _loaded.Add(0);
            _active = 0;
            GameObject.CurrentSceneIndex = 0;
        }

        private static void Load(int buildIndex, LoadSceneMode mode, Action builder)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (var loaded in _loaded.ToArray())
                {
                    Unload(loaded);
                }
            }

            var previous = GameObject.CurrentSceneIndex;
            GameObject.CurrentSceneIndex = buildIndex;
            // Here a scene is known only by its build index, so loading the same index twice
            // additively gives one Scene, while Unity gives two separate scenes.
            _loaded.Add(buildIndex);
            try
            {
                builder?.Invoke();
            }
            finally
            {
                GameObject.CurrentSceneIndex = previous;
            }

            if (mode == LoadSceneMode.Single)
            {
                _active = buildIndex;
                GameObject.CurrentSceneIndex = buildIndex;
            }
        }

        private static void Unload(int buildIndex)
        {
            foreach (var go in GameObject.AllGameObjects.ToList())
            {
                if (go.transform.parent == null && go.SceneIndex == buildIndex)
                {
                    Object.Destroy(go);
                }
            }

            _loaded.Remove(buildIndex);
            if (_active == buildIndex && _loaded.Count > 0)
            {
                _active = _loaded[0];
                GameObject.CurrentSceneIndex = _active;
            }
        }

        #endregion
    }
}
