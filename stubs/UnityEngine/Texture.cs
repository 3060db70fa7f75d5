// Stand-in for the Unity engine's textures and sprites: real pixels; image files are read and written
// through StbImageSharp and StbImageWriteSharp.
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat { ARGB32 = 5, RGB24 = 3, RGBA32 = 4, DXT1 = 10 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        internal Color32[] pixels;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        /// <summary>
        /// The format and mip chain are ignored, so every texture holds plain 32-bit pixels and
        /// nothing is compressed.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width; this.height = height;
            pixels = new Color32[width * height];
        }
        /// <summary>
        /// An index outside the texture is neither clamped nor wrapped as in Unity: it throws, or x
        /// past the width lands in the next row.
        /// </summary>
        public Color32 GetPixel32(int x, int y) { return pixels[y * width + x]; }
        public void SetPixel32(int x, int y, Color32 c) { pixels[y * width + x] = c; }
        /// <summary>
        /// Empty, unlike Unity, which uploads to the GPU; the pixels read back are the array that
        /// was set.
        /// </summary>
        public void Apply() { }
        // Reads what the camera drew; nothing is drawn here, so the area stays blank (black).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height && destY + y < height; y++)
                for (int x = 0; x < (int)source.width && destX + x < width; x++) pixels[(destY + y) * width + destX + x] = new Color32(0, 0, 0, 255);
        }
        public bool LoadImage(byte[] data)
        {
            ImageResult image;
            try { image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch { return false; }
            width = image.Width; height = image.Height;
            pixels = new Color32[width * height];
            for (int y = 0; y < height; y++)   // image rows run top-down, Unity's bottom-up
                for (int x = 0; x < width; x++)
                {
                    int i = ((height - 1 - y) * width + x) * 4;
                    pixels[y * width + x] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
                }
            return true;
        }
        byte[] Rgba()
        {
            var data = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    var c = pixels[y * width + x]; int i = ((height - 1 - y) * width + x) * 4;
                    data[i] = c.r; data[i + 1] = c.g; data[i + 2] = c.b; data[i + 3] = c.a;
                }
            return data;
        }
        public byte[] EncodeToPNG()
        {
            using (var ms = new MemoryStream())
            {
                new ImageWriter().WritePng(Rgba(), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
                return ms.ToArray();
            }
        }
        public byte[] EncodeToJPG(int quality)
        {
            using (var ms = new MemoryStream())
            {
                new ImageWriter().WriteJpg(Rgba(), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms, quality);
                return ms.ToArray();
            }
        }
        internal override Object CloneAsset()
        {
            var copy = (Texture2D)base.CloneAsset();
            copy.pixels = (Color32[])pixels.Clone();
            return copy;
        }
    }

    public class Sprite : Object
    {
        Texture2D tex;
        public Texture2D texture { get { return tex; } }
        public Rect rect { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { tex = texture, rect = rect, name = texture != null ? texture.name : "" };
        }
    }
}
