// Stand-in for the Unity engine (UnityEngine.Texture, Texture2D, RenderTexture, TextureFormat, FilterMode, CubemapFace):
// Texture2D really holds its pixels (RGBA, 8 bits a channel); render textures hold their settings only.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point = 0, Bilinear = 1 }
    public enum CubemapFace { PositiveY = 2 }

    public class Texture : Object
    {
        protected int m_Width, m_Height;

        public int width => m_Width;
        public int height => m_Height;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
    }

    public class Texture2D : Texture
    {
        byte[] m_Pixels; // rows from the bottom, 4 bytes a pixel

        internal Texture2D() : this(2, 2) { } // for blank placeholder assets

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// mipChain is ignored here and only one level of pixels is kept, while Unity allocates the
        /// full mipmap chain when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            Alloc(width, height);
        }

        public TextureFormat format { get; private set; }

        void Alloc(int w, int h)
        {
            m_Width = Math.Max(w, 0); m_Height = Math.Max(h, 0);
            m_Pixels = new byte[m_Width * m_Height * 4];
        }

        // Coordinates outside the texture repeat, as with Unity's default wrap mode.
        int Index(int x, int y)
        {
            x %= m_Width; if (x < 0) x += m_Width;
            y %= m_Height; if (y < 0) y += m_Height;
            return (y * m_Width + x) * 4;
        }

        static byte ToByte(float f) => (byte)Math.Round(Math.Clamp(f, 0f, 1f) * 255f);

        public Color GetPixel(int x, int y)
        {
            if (m_Pixels.Length == 0) return Color.clear;
            int i = Index(x, y);
            return new Color(m_Pixels[i] / 255f, m_Pixels[i + 1] / 255f, m_Pixels[i + 2] / 255f, m_Pixels[i + 3] / 255f);
        }

        public void SetPixel(int x, int y, Color c)
        {
            if (m_Pixels.Length == 0) return;
            int i = Index(x, y);
            m_Pixels[i] = ToByte(c.r); m_Pixels[i + 1] = ToByte(c.g); m_Pixels[i + 2] = ToByte(c.b); m_Pixels[i + 3] = ToByte(c.a);
        }

        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * m_Width - 0.5f, y = v * m_Height - 0.5f;
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            float fx = x - x0, fy = y - y0;
            Color bottom = Color.LerpUnclamped(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            Color top = Color.LerpUnclamped(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.LerpUnclamped(bottom, top, fy);
        }

        public Color[] GetPixels()
        {
            var c = new Color[m_Width * m_Height];
            for (int i = 0; i < c.Length; i++)
                c[i] = new Color(m_Pixels[i * 4] / 255f, m_Pixels[i * 4 + 1] / 255f, m_Pixels[i * 4 + 2] / 255f, m_Pixels[i * 4 + 3] / 255f);
            return c;
        }

        public void SetPixels(Color[] colors)
        {
            int n = m_Width * m_Height;
            if (colors.Length < n) throw new ArgumentException("Texture2D.SetPixels: size of data to be filled was larger than the size of data available in the source array.");
            for (int i = 0; i < n; i++)
            {
                Color c = colors[i];
                m_Pixels[i * 4] = ToByte(c.r); m_Pixels[i * 4 + 1] = ToByte(c.g); m_Pixels[i * 4 + 2] = ToByte(c.b); m_Pixels[i * 4 + 3] = ToByte(c.a);
            }
        }

        /// <summary>
        /// Empty here, so nothing is uploaded and makeNoLongerReadable has no effect; in Unity,
        /// Apply uploads the pixels to the GPU, and with that flag later pixel reads fail.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        // The new pixels are blank, as Unity leaves them undefined.
        public bool Resize(int width, int height)
        {
            Alloc(width, height);
            return true;
        }

        // Nothing is rendered, so there is nothing to read: the pixels stay as they are.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true) { }

        internal byte[] RawRGBA => m_Pixels;

        internal void SetRawRGBA(int w, int h, byte[] rgba)
        {
            m_Width = w; m_Height = h; m_Pixels = rgba;
            format = TextureFormat.RGBA32;
        }
    }

    public class RenderTexture : Texture
    {
        internal RenderTexture() : this(256, 256, 24) { } // for blank placeholder assets

        public RenderTexture(int width, int height, int depth)
        {
            m_Width = width; m_Height = height; this.depth = depth;
        }

        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public int antiAliasing { get; set; } = 1;
        public TextureDimension dimension { get; set; } = TextureDimension.Tex2D;
    }
}
