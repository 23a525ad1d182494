// Stand-in for UnityEngine's Texture, Texture2D, Sprite and ImageConversion: sizes and pixels held in memory.
using System;

namespace UnityEngine;

public enum TextureFormat
{
    RGBA32 = 4
}

public enum TextureWrapMode
{
    Repeat = 0,
    Clamp = 1
}

public enum FilterMode
{
    Point = 0,
    Bilinear = 1
}

public enum SpriteMeshType
{
    FullRect = 0,
    Tight = 1
}

public class UnityException : Exception
{
    public UnityException(string message)
        : base(message)
    {
    }
}

public class Texture : Object
{
    public int width { get; internal set; }
    public int height { get; internal set; }
    public TextureWrapMode wrapMode { get; set; }
    public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
}

public sealed class Texture2D : Texture
{
    private Color[] pixels;

    public Texture2D(int width, int height)
        : this(width, height, TextureFormat.RGBA32, true)
    {
    }

    /// <summary>
    /// mipChain is ignored and no mip levels are kept, unlike Unity, which builds a mip chain when
    /// it is true.
    /// </summary>
    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
    {
        format = textureFormat;
        Resize(width, height);
    }

    public TextureFormat format { get; private set; }
    public bool isReadable { get; private set; } = true;

    internal void Resize(int width, int height)
    {
        this.width = Math.Max(0, width);
        this.height = Math.Max(0, height);
        pixels = new Color[this.width * this.height];
    }

    private void CheckReadable()
    {
        if (!isReadable)
            throw new UnityException("Texture '" + name + "' is not readable, the texture memory can not be accessed from scripts.");
    }

    public void SetPixel(int x, int y, Color color)
    {
        CheckReadable();
        // Coordinates outside the texture are dropped here; Unity instead clamps or repeats them,
        // depending on wrapMode.
        if (x >= 0 && y >= 0 && x < width && y < height)
            pixels[y * width + x] = color;
    }

    public void SetPixels32(Color32[] colors)
    {
        CheckReadable();
        for (int i = 0; i < Math.Min(colors.Length, pixels.Length); i++)
            pixels[i] = colors[i];
    }

    public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
    {
        // Only the readability flag changes; Unity's Apply also uploads the pixels to the GPU.
        if (makeNoLongerReadable)
            isReadable = false;
    }

    public bool LoadImage(byte[] data) => ImageConversion.LoadImage(this, data, false);
}

public static class ImageConversion
{
    private static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

    // Reads the size from a PNG's IHDR chunk; pixels are not decoded (the texture is left blank).
    public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false)
    {
        if (data == null || data.Length < 24)
            return false;
        // Only PNG data is accepted, and anything else returns false; Unity's LoadImage also reads
        // JPG.
        for (int i = 0; i < PngSignature.Length; i++)
            if (data[i] != PngSignature[i])
                return false;
        if (data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R')
            return false;
        int width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
        int height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
        tex.Resize(width, height);
        if (markNonReadable)
            tex.Apply(false, true);
        return true;
    }
}

public sealed class Sprite : Object
{
    private Sprite()
    {
    }

    public Texture2D texture { get; private set; }
    public Rect rect { get; private set; }
    public Vector2 pivot { get; private set; }
    public float pixelsPerUnit { get; private set; }
    public Vector4 border { get; private set; }
    public SpriteMeshType meshType { get; private set; }

    // Local bounds in world units: size = rect size / pixelsPerUnit, offset so the pivot sits at the origin.
    public Bounds bounds
    {
        get
        {
            Vector2 size = rect.size / pixelsPerUnit;
            Vector2 center = (rect.size * 0.5f - pivot) / pixelsPerUnit;
            return new Bounds(center, size);
        }
    }

    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0,
        SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default)
    {
        return new Sprite
        {
            texture = texture,
            rect = rect,
            pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
            pixelsPerUnit = pixelsPerUnit <= 0f ? 100f : pixelsPerUnit,
            border = border,
            meshType = meshType,
            name = texture != null ? texture.name : ""
        };
    }
}
