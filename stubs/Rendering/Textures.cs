// Stand-in for the engine's Texture, Texture2D, TextureFormat, RenderTexture and Sprite (UnityEngine), written for this project: only what src/ calls.
using System;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    // Pixels kept in memory, row 0 at the bottom; EncodeToPNG and LoadImage read and write real PNG files.
    public class Texture2D : Texture
    {
        Color32[] pixels = new Color32[0];

        Texture2D() { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            if (width < 0 || height < 0) throw new ArgumentException("Texture dimensions must not be negative.");
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        // Coordinates outside the texture wrap around (the default repeat mode).
        public Color GetPixel(int x, int y)
        {
            if (width == 0 || height == 0) return default(Color);
            x = ((x % width) + width) % width;
            y = ((y % height) + height) % height;
            return pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            pixels[y * width + x] = ToColor32(color);
        }

        public void Apply() { }

        // Copies the rectangle from the active render texture (or the screen) to (destX, destY).
        // Nothing is ever drawn, so what is read is the blank, transparent target.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture target = RenderTexture.active;
            int sourceWidth = target != null ? target.width : Screen.width;
            int sourceHeight = target != null ? target.height : Screen.height;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y;
                    if (sx < 0 || sy < 0 || sx >= sourceWidth || sy >= sourceHeight) continue;
                    SetPixel(destX + x, destY + y, new Color(0f, 0f, 0f, 0f));
                }
        }

        public byte[] EncodeToPNG() { return Png.Encode(width, height, pixels); }

        // Replaces size and pixels with those of the PNG; false, and no change, if it cannot be read.
        public bool LoadImage(byte[] data)
        {
            Color32[] loaded = Png.Decode(data, out int w, out int h);
            if (loaded == null) return false;
            width = w;
            height = h;
            pixels = loaded;
            return true;
        }

        static Color32 ToColor32(Color c)
        {
            return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        }

        static byte ToByte(float f) { return (byte)Math.Round(Math.Min(Math.Max(f, 0f), 1f) * 255f); }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;

        public int anisoLevel = 1;
        public int antiAliasing = 1;

        RenderTexture() { }
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        public Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            if (rect.x < 0 || rect.y < 0 || rect.x + rect.width > texture.width || rect.y + rect.height > texture.height)
                throw new ArgumentException("Could not create sprite (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height + ") from a texture of " + texture.width + "x" + texture.height + ".");
            return new Sprite { texture = texture, rect = rect };
        }
    }
}
