// Stand-in for the game engine's textures (UnityEngine): Texture, Texture2D (pixels, ReadPixels, PNG through BigGustave), RenderTexture, the screen's pixels, Sprite, WWW for file:// URLs.
using System;
using System.Collections;
using System.IO;
using BigGustave;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

    public class Texture : Object
    {
        // RGBA bytes, row 0 at the bottom like the engine.
        internal byte[] pixels = new byte[0];
        internal int w, h;

        public virtual int width { get { return w; } }
        public virtual int height { get { return h; } }

        internal void Allocate(int width, int height)
        {
            w = width;
            h = height;
            pixels = new byte[width * height * 4];
        }

        internal void Fill(Color c)
        {
            if (pixels.Length == 0) return;
            Put(0, c);
            for (int n = 4; n < pixels.Length; n *= 2)
                Array.Copy(pixels, 0, pixels, n, Math.Min(n, pixels.Length - n));
        }

        internal void Put(int i, Color c)
        {
            pixels[i] = ToByte(c.r); pixels[i + 1] = ToByte(c.g); pixels[i + 2] = ToByte(c.b); pixels[i + 3] = ToByte(c.a);
        }

        internal Color Get(int i)
        {
            return new Color(pixels[i] / 255f, pixels[i + 1] / 255f, pixels[i + 2] / 255f, pixels[i + 3] / 255f);
        }

        static byte ToByte(float f) { return (byte)Math.Round(Mathf.Clamp01(f) * 255f); }
    }

    public class RenderTexture : Texture
    {
        static RenderTexture screen;

        public static RenderTexture active;

        static RenderTexture() { EngineHost.WorldReset += () => active = null; }

        public RenderTexture(int width, int height, int depth) { Allocate(width, height); }

        // The screen's pixels, sized like Screen; `render` has every camera without a target draw into it first.
        internal static RenderTexture ScreenPixels(bool render)
        {
            if (screen == null || screen.w != Screen.width || screen.h != Screen.height)
                screen = new RenderTexture(Screen.width, Screen.height, 24);
            if (render)
                foreach (Camera c in FindObjectsOfType<Camera>())
                    if (c.enabled && c.targetTexture == null) c.Render();
            return screen;
        }
    }

    public class Texture2D : Texture
    {
        public TextureFormat format;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            Allocate(width, height);
            if (!HasAlpha) Fill(Color.black);
        }

        bool HasAlpha { get { return format != TextureFormat.RGB24; } }

        int Index(int x, int y) { return (Mathf.Clamp(y, 0, h - 1) * w + Mathf.Clamp(x, 0, w - 1)) * 4; }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= w || y >= h) return;
            if (!HasAlpha) color.a = 1f;
            Put(Index(x, y), color);
        }

        public Color[] GetPixels()
        {
            Color[] c = new Color[w * h];
            for (int i = 0; i < c.Length; i++) c[i] = Get(i * 4);
            return c;
        }

        public void Apply() { }

        // Copies the rectangle from the active render texture (or the screen) to (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            Texture src = RenderTexture.active != null ? RenderTexture.active : RenderTexture.ScreenPixels(true);
            int sx = (int)source.x, sy = (int)source.y;
            int x0 = Math.Max(Math.Max(0, -sx), -destX), x1 = Math.Min(Math.Min((int)source.width, src.w - sx), w - destX);
            for (int y = 0; y < (int)source.height; y++)
            {
                int fy = sy + y, ty = destY + y;
                if (fy < 0 || fy >= src.h || ty < 0 || ty >= h || x1 <= x0) continue;
                Array.Copy(src.pixels, (fy * src.w + sx + x0) * 4, pixels, (ty * w + destX + x0) * 4, (x1 - x0) * 4);
                if (!HasAlpha)
                    for (int x = x0; x < x1; x++) pixels[(ty * w + destX + x) * 4 + 3] = 255;
            }
        }

        // PNG rows run top to bottom, so rows are flipped on the way out and in. Always RGBA, as the package's
        // reader cannot read back the palette images it writes for RGB.
        public byte[] EncodeToPNG()
        {
            byte[] rgba = new byte[w * h * 4];
            for (int y = 0; y < h; y++)
                Array.Copy(pixels, (h - 1 - y) * w * 4, rgba, y * w * 4, w * 4);
            // The package's "Bgra32" input is in fact taken in R, G, B, A order.
            return PngBuilder.FromBgra32Pixels(rgba, w, h, true).Save(new PngBuilder.SaveOptions { AttemptCompression = true });
        }

        // PNG only; like the engine, a loaded PNG is RGBA32.
        public bool LoadImage(byte[] data)
        {
            Png png;
            try { png = Png.Open(data); }
            catch (Exception) { return false; }
            format = TextureFormat.RGBA32;
            Allocate(png.Width, png.Height);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    Pixel p = png.GetPixel(x, h - 1 - y);
                    int i = (y * w + x) * 4;
                    pixels[i] = p.R; pixels[i + 1] = p.G; pixels[i + 2] = p.B; pixels[i + 3] = png.HasAlphaChannel ? p.A : (byte)255;
                }
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { texture = texture, rect = rect };
        }
    }

    // Reads a file:// URL at once; yielding it in a coroutine resumes straight away.
    public class WWW : IEnumerator
    {
        public byte[] bytes { get; private set; }

        public WWW(string url)
        {
            try { bytes = File.ReadAllBytes(new Uri(url).LocalPath); }
            catch (Exception) { bytes = new byte[0]; }
        }

        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }

        object IEnumerator.Current { get { return null; } }
        bool IEnumerator.MoveNext() { return false; }
        void IEnumerator.Reset() { }
    }
}
