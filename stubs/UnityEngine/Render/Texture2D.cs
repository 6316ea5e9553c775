// Stand-in for Unity's UnityEngine.Texture2D and UnityEngine.TextureFormat (engine not available here): a texture
// with real pixels kept as RGBA bytes, row 0 at the bottom as in Unity. Formats without alpha keep alpha at 255.
// LoadImage decodes a PNG (BigGustave package), takes its size and exact bytes (no colour conversion) and may run
// on any thread; EncodeToPNG writes a real PNG (top row first). GetRawTextureData/LoadRawTextureData use the
// byte layout of the texture's format (RGB24, RGBA32, ARGB32).
using System;
using System.IO;
using BigGustave;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
    }

    public class Texture2D : Texture
    {
        private Color32[] m_Pixels;
        private TextureFormat m_Format;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : this(width, height, textureFormat, mipChain, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            if (width < 0 || height < 0) throw new ArgumentException("Texture dimensions must not be negative.");
            m_Width = width;
            m_Height = height;
            m_Format = textureFormat;
            m_Pixels = new Color32[width * height];
            if (!HasAlpha(textureFormat))
                for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i].a = 255;
        }

        public TextureFormat format { get { return m_Format; } }

        // Gives the texture a new size and format; its pixels start cleared until data is loaded.
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            m_Width = width;
            m_Height = height;
            m_Format = format;
            m_Pixels = new Color32[width * height];
            return true;
        }

        private static bool HasAlpha(TextureFormat f) { return f != TextureFormat.RGB24; }

        private Color32 Store(Color32 c)
        {
            if (!HasAlpha(m_Format)) c.a = 255;
            return c;
        }

        private int Wrap(int v, int size)
        {
            if (size == 0) return 0;
            switch (wrapMode)
            {
                case TextureWrapMode.Clamp:
                    return v < 0 ? 0 : (v >= size ? size - 1 : v);
                case TextureWrapMode.Mirror:
                case TextureWrapMode.MirrorOnce:
                {
                    int period = size * 2;
                    int m = ((v % period) + period) % period;
                    return m < size ? m : period - 1 - m;
                }
                default:
                    return ((v % size) + size) % size;
            }
        }

        private void CheckSize(int count)
        {
            if (count != m_Pixels.Length)
                throw new ArgumentException("Array size must be at least width*height (" + m_Pixels.Length + "), got " + count + ".");
        }

        // ---- pixels ------------------------------------------------------------------------------------------

        public Color GetPixel(int x, int y)
        {
            if (m_Pixels.Length == 0) return Color.clear;
            return m_Pixels[Wrap(y, m_Height) * m_Width + Wrap(x, m_Width)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            // In Unity, SetPixel clamps or repeats coordinates outside the texture according to
            // wrapMode; this stub drops such a write and leaves the pixels unchanged.
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = Store(color);
        }

        public Color32[] GetPixels32()
        {
            return (Color32[])m_Pixels.Clone();
        }

        public void SetPixels32(Color32[] colors)
        {
            CheckSize(colors.Length);
            for (int i = 0; i < colors.Length; i++) m_Pixels[i] = Store(colors[i]);
        }

        // Uploads to the GPU in Unity; the pixels here are already what a reader sees.
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }

        // Copies from RenderTexture.active (or the screen, which holds nothing and reads as black) into this
        // texture at (destX, destY); source rows count from the bottom as in Unity.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture rt = RenderTexture.active;
            int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
            for (int j = 0; j < h; j++)
                for (int i = 0; i < w; i++)
                {
                    Color32 c = rt != null ? rt.ReadPixel(sx + i, sy + j) : new Color32(0, 0, 0, 255);
                    int dx = destX + i, dy = destY + j;
                    if (dx >= 0 && dy >= 0 && dx < m_Width && dy < m_Height) m_Pixels[dy * m_Width + dx] = Store(c);
                }
        }

        // ---- raw data ----------------------------------------------------------------------------------------

        private int BytesPerPixel { get { return m_Format == TextureFormat.RGB24 ? 3 : 4; } }

        public byte[] GetRawTextureData()
        {
            int bpp = BytesPerPixel;
            // The mipChain and linear arguments are ignored, so no mip levels exist here and this
            // array holds only the full-size level. In Unity, a texture made with a mip chain
            // returns every level.
            byte[] data = new byte[m_Pixels.Length * bpp];
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                Color32 c = m_Pixels[i];
                int o = i * bpp;
                switch (m_Format)
                {
                    case TextureFormat.RGB24: data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b; break;
                    case TextureFormat.RGBA32: data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b; data[o + 3] = c.a; break;
                    default: data[o] = c.a; data[o + 1] = c.r; data[o + 2] = c.g; data[o + 3] = c.b; break;
                }
            }
            return data;
        }

        public void LoadRawTextureData(byte[] data)
        {
            int bpp = BytesPerPixel;
            if (data == null || data.Length < m_Pixels.Length * bpp)
                throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                int o = i * bpp;
                switch (m_Format)
                {
                    case TextureFormat.RGB24: m_Pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], 255); break;
                    case TextureFormat.RGBA32: m_Pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]); break;
                    default: m_Pixels[i] = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]); break;
                }
            }
        }

        // ---- PNG ---------------------------------------------------------------------------------------------

        public bool LoadImage(byte[] data)
        {
            // Unity's LoadImage also reads JPG. Here only bytes that BigGustave can open as a PNG
            // load; anything else returns false and leaves the texture as it was.
            if (data == null || data.Length == 0) return false;
            Png png;
            try
            {
                png = Png.Open(data, (IChunkVisitor)null);
            }
            catch (Exception)
            {
                return false;
            }
            int w = png.Width, h = png.Height;
            Color32[] pixels = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                int row = (h - 1 - y) * w;
                for (int x = 0; x < w; x++)
                {
                    Pixel p = png.GetPixel(x, y);
                    pixels[row + x] = new Color32(p.R, p.G, p.B, png.HasAlphaChannel ? p.A : (byte)255);
                }
            }
            // Unity loads every PNG as ARGB32. This stub gives RGB24 to a PNG without an alpha
            // channel, which changes BytesPerPixel and the raw data layout afterwards.
            m_Format = png.HasAlphaChannel ? TextureFormat.ARGB32 : TextureFormat.RGB24;
            m_Width = w;
            m_Height = h;
            m_Pixels = pixels;
            return true;
        }

        public byte[] EncodeToPNG()
        {
            bool alpha = HasAlpha(m_Format);
            PngBuilder builder = PngBuilder.Create(m_Width, m_Height, alpha);
            for (int y = 0; y < m_Height; y++)
            {
                int row = (m_Height - 1 - y) * m_Width;
                for (int x = 0; x < m_Width; x++)
                {
                    Color32 c = m_Pixels[row + x];
                    builder.SetPixel(new Pixel(c.r, c.g, c.b, alpha ? c.a : (byte)255, false), x, y);
                }
            }
            using (MemoryStream stream = new MemoryStream())
            {
                builder.Save(stream, new PngBuilder.SaveOptions());
                return stream.ToArray();
            }
        }
    }
}
