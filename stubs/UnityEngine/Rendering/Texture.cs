// Stand-in for the Unity engine: UnityEngine.Texture, Texture2D, RenderTexture and Sprite (plain: a texture holds its size and pixels).
using System;

// A render texture stays blank, as no camera draws here.
namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }
    public enum RenderTextureFormat { ARGB32 = 0 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    public class Texture : Object
    {
        internal int w, h;
        public virtual int width => w;
        public virtual int height => h;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    public sealed class Texture2D : Texture
    {
        Color32[] pixels;

        /// <summary>
        /// The format and the mip chain are ignored: pixels are kept as Color32 with no mip levels,
        /// while Unity keeps both.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            if (width < 0 || height < 0) throw new ArgumentException("Texture dimensions must be non-negative.");
            w = width; h = height; name = "";
            pixels = new Color32[width * height];
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length < pixels.Length) throw new ArgumentException("Texture2D.SetPixels32: size of data to be filled was larger than provided array.");
            Array.Copy(colors, pixels, pixels.Length);
        }
        public Color32[] GetPixels32() => (Color32[])pixels.Clone();
        /// <summary>
        /// This does nothing, unlike Unity, which uploads the pixels to the GPU; here GetPixels32
        /// sees each SetPixels32 at once.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        // Copies from the active render texture (or the screen): both are blank here, transparent black.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int tx = destX + x, ty = destY + y;
                    if (tx >= 0 && ty >= 0 && tx < w && ty < h) pixels[ty * w + tx] = new Color32(0, 0, 0, 0);
                }
        }
    }

    public sealed class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { w = width; h = height; name = ""; }
        public static RenderTexture active { get; set; }
        /// <summary>
        /// Nothing is allocated and success is always reported, while Unity creates the texture on
        /// the GPU.
        /// </summary>
        public bool Create() => true;
        public void Release() { }
    }

    public sealed class Sprite : Object
    {
        Sprite() { }
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Vector4 border { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            if (rect.x < 0 || rect.y < 0 || rect.xMax > texture.width || rect.yMax > texture.height)
            { Debug.LogError("Could not create sprite (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height + ") from a " + texture.width + "x" + texture.height + " texture."); return null; }
            return new Sprite { texture = texture, rect = rect, pivot = Vector2.Scale(pivot, rect.size), pixelsPerUnit = pixelsPerUnit, border = border, name = "" };
        }
    }
}
