// Stand-in for Unity 4's textures: Texture2D holds a real pixel array; a RenderTexture holds only the colour it was
// cleared to (nothing is drawn), which Blit carries on and ReadPixels copies. Written for this project.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { Alpha8 = 1, ARGB4444, RGB24, RGBA32, ARGB32 }
    public enum RenderTextureFormat { ARGB32, Depth }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true)
        {
        }

        /// <summary>
        /// The mipmap flag is ignored and no mip levels are kept, whereas Unity builds a mip chain
        /// when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            base.width = width;
            base.height = height;
            this.format = format;
            pixels = new Color[width * height];
        }

        public TextureFormat format { get; private set; }

        int Coord(int v, int size)
        {
            return wrapMode == TextureWrapMode.Clamp ? Mathf.Clamp(v, 0, size - 1) : ((v % size) + size) % size;
        }

        public Color GetPixel(int x, int y) { return pixels[Coord(y, height) * width + Coord(x, width)]; }
        public void SetPixel(int x, int y, Color c) { pixels[Coord(y, height) * width + Coord(x, width)] = c; }
        public Color[] GetPixels() { return (Color[])pixels.Clone(); }

        public void SetPixels(Color[] colors)
        {
            Array.Copy(colors, pixels, pixels.Length);
        }

        /// <summary>
        /// Empty here, unlike Unity, where Apply uploads the changed pixels to the graphics card;
        /// this stub draws nothing, so there is nothing to upload.
        /// </summary>
        public void Apply()
        {
        }

        // Copies the active render target's (or screen's) content, which is only its clear colour, into the given area.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture rt = RenderTexture.active;
            Color c = rt != null ? rt.content : Color.clear;
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    if (destX + x < width && destY + y < height)
                    {
                        pixels[(destY + y) * width + destX + x] = c;
                    }
                }
            }
        }
    }

    public sealed class RenderTexture : Texture
    {
        static readonly List<RenderTexture> pool = new List<RenderTexture>();
        bool created;
        internal Color content = Color.clear;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.ARGB32)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            base.width = width;
            base.height = height;
            this.depth = depth;
            this.format = format;
        }

        public static RenderTexture active { get; set; }

        internal static void Clear()
        {
            active = null;
            pool.Clear();
        }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool useMipMap { get; set; }

        public bool Create()
        {
            created = true;
            return true;
        }

        public bool IsCreated() { return created; }

        public void Release()
        {
            created = false;
            content = Color.clear;
        }

        public void DiscardContents()
        {
            content = Color.clear;
        }

        public static RenderTexture GetTemporary(int width, int height, int depth = 0, RenderTextureFormat format = RenderTextureFormat.ARGB32)
        {
            RenderTexture rt = pool.Find(t => t.width == width && t.height == height && t.depth == depth && t.format == format && !t.destroyed);
            if (rt == null)
            {
                return new RenderTexture(width, height, depth, format) { created = true };
            }
            pool.Remove(rt);
            return rt;
        }

        /// <summary>
        /// Returned textures stay pooled until Clear, whereas Unity frees temporary textures that
        /// go unused for a few frames.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture rt)
        {
            if (rt != null && !pool.Contains(rt))
            {
                pool.Add(rt);
            }
        }
    }

    public static class Graphics
    {
        // Nothing is drawn: the target becomes active and takes on the source's content; the material gets the
        // source as _MainTex as Unity sets it.
        public static void Blit(Texture source, RenderTexture dest, Material mat = null, int pass = -1)
        {
            if (mat != null)
            {
                mat.mainTexture = source;
            }
            RenderTexture.active = dest;
            if (dest != null)
            {
                dest.content = source is RenderTexture rt ? rt.content : Color.clear;
            }
        }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// These always report support, where Unity answers from the running device's graphics
        /// hardware.
        /// </summary>
        public static bool supportsImageEffects { get { return true; } }
        public static bool supportsRenderTextures { get { return true; } }
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) { return true; }
    }
}
