// Stand-in for Unity's Texture (UnityEngine engine stand-in): a size, no GPU data.
namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; protected set; }

        public virtual int height { get; protected set; }
    }
}
