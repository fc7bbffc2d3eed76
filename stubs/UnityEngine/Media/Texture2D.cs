// Stand-in for Unity's Texture2D (UnityEngine engine stand-in): the pixels are kept in memory (mip level 0 only).
using System;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        private readonly Color[] _pixels;
        private readonly bool _hasAlpha;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false)
        {
        }

        /// <summary>
        /// mipChain and linear are ignored here, so only one level is kept and no colour-space
        /// handling is done, unlike Unity.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width;
            this.height = height;
            _hasAlpha = textureFormat != TextureFormat.RGB24;
            _pixels = new Color[width * height];
            Array.Fill(_pixels, _hasAlpha ? Color.clear : Color.black);
        }

        /// <summary>
        /// miplevel is ignored here, while Unity reads the given mip level.
        /// </summary>
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel)
        {
            Color[] result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
            {
                Array.Copy(_pixels, (y + j) * width + x, result, j * blockWidth, blockWidth);
            }
            return result;
        }

        public void SetPixels(Color[] colors) => SetPixels(0, 0, width, height, colors, 0);

        /// <summary>
        /// miplevel is ignored here, while Unity writes the given mip level.
        /// </summary>
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel)
        {
            if (colors.Length < blockWidth * blockHeight || x < 0 || y < 0 || x + blockWidth > width || y + blockHeight > height)
            {
                throw new ArgumentException("Texture2D.SetPixels: the block does not fit the texture or the colour array.");
            }
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++)
                {
                    Color c = colors[j * blockWidth + i];
                    if (!_hasAlpha) c.a = 1f;
                    _pixels[(y + j) * width + x + i] = c;
                }
            }
        }

        // Reads from RenderTexture.active: the stand-in renders nothing, so the block becomes blank pixels.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            int w = Math.Min((int)source.width, width - destX), h = Math.Min((int)source.height, height - destY);
            SetPixels(destX, destY, w, h, new Color[w * h], 0);
        }

        // Uploads to the GPU in Unity; the pixels here are already final.
        public void Apply()
        {
        }
    }
}
