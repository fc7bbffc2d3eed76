// Stand-in only, not Unity API: the host's side of SceneManager (UnityEngine engine stand-in).
using System;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class EngineLoop
    {
        /// <summary>The builder creates the scene's objects when SceneManager loads that build index.</summary>
        public static void RegisterScene(int buildIndex, Action builder)
        {
            SceneManager.Register(buildIndex, builder);
        }

        /// <summary>
        /// Marks the host-built main scene as the loaded and active one (build index 0 by default, before any call).
        /// Call it before building the main scene: the objects created afterwards belong to it.
        /// </summary>
        public static void SetMainScene(int buildIndex)
        {
            SceneManager.SetMain(buildIndex);
        }

        static partial void ResetScenesPart()
        {
            SceneManager.Clear();
            Addressables.Clear();
        }
    }
}
