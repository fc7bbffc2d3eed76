// Stand-in for Unity's RenderTexture (UnityEngine engine stand-in): a size and the active target, nothing is rendered.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture active { get; set; }

        // Frees the GPU surface in Unity; the stand-in holds none.
        public void Release()
        {
        }
    }
}
