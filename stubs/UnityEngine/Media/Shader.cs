// Stand-in for Unity's Shader (UnityEngine engine stand-in): stable property ids and named shaders, no programs.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> PropertyIds = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> Shaders = new Dictionary<string, Shader>();

        public static int PropertyToID(string name)
        {
            lock (PropertyIds)
            {
                if (!PropertyIds.TryGetValue(name, out int id))
                {
                    id = PropertyIds.Count + 1;
                    PropertyIds[name] = id;
                }
                return id;
            }
        }

        /// <summary>
        /// Here an unknown name gets a new shader, while Unity returns null for a shader it cannot
        /// find.
        /// </summary>
        public static Shader Find(string name)
        {
            lock (Shaders)
            {
                if (!Shaders.TryGetValue(name, out Shader shader))
                {
                    shader = new Shader { name = name };
                    Shaders[name] = shader;
                }
                return shader;
            }
        }
    }
}
