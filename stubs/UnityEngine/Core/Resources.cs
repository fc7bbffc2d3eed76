// Stand-in for Unity's Resources (UnityEngine engine stand-in): serves the assets the host registered with EngineLoop.RegisterResource.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type type) =>
            _assets.TryGetValue(path, out Object asset) && asset != null && type.IsInstanceOfType(asset) ? asset : null;

        internal static void Register(string path, Object asset) => _assets[path] = asset;

        internal static void Clear() => _assets.Clear();
    }
}
