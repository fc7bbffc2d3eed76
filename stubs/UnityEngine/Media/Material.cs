// Stand-in for Unity's Material (UnityEngine engine stand-in): shader properties kept by id, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<int, object> _properties = new Dictionary<int, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; set; }

        public void SetFloat(int nameID, float value) => _properties[nameID] = value;

        public void SetColor(int nameID, Color value) => _properties[nameID] = value;

        public void SetTexture(int nameID, Texture value) => _properties[nameID] = value;
    }
}
