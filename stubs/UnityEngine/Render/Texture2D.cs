// Stand-in for Unity's UnityEngine.Texture2D and UnityEngine.TextureFormat (engine not available here): a texture
// with real pixels kept as RGBA bytes, row 0 at the bottom as in Unity. Formats without alpha keep alpha at 255.
// LoadImage decodes a PNG (BigGustave package), takes its size and exact bytes (no colour conversion) and may run
// on any thread; EncodeToPNG writes a real PNG (top row first). GetRawTextureData/LoadRawTextureData use the
// byte layout of the texture's format (Alpha8, RGB24, RGBA32, ARGB32, BGRA32).
using System;
using System.IO;
using BigGustave;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        R16 = 9,
        DXT1 = 10,
        DXT5 = 12,
        RGBA4444 = 13,
        BGRA32 = 14,
        RHalf = 15,
        RGHalf = 16,
        RGBAHalf = 17,
        RFloat = 18,
        RGFloat = 19,
        RGBAFloat = 20,
        R8 = 63,
    }

    public class Texture2D : Texture
    {
        private Color32[] m_Pixels;
        private TextureFormat m_Format;
        private readonly bool m_MipChain;
        private readonly bool m_Linear;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : this(width, height, textureFormat, mipChain, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            if (width < 0 || height < 0) throw new ArgumentException("Texture dimensions must not be negative.");
            m_Width = width;
            m_Height = height;
            m_Format = textureFormat;
            m_MipChain = mipChain;
            m_Linear = linear;
            m_Pixels = new Color32[width * height];
            if (!HasAlpha(textureFormat))
                for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i].a = 255;
        }

        public override int width { get { return m_Width; } set { throw new NotSupportedException("Texture2D width can not be set; use Resize."); } }
        public override int height { get { return m_Height; } set { throw new NotSupportedException("Texture2D height can not be set; use Resize."); } }

        public TextureFormat format { get { return m_Format; } }

        private static bool HasAlpha(TextureFormat f)
        {
            switch (f)
            {
                case TextureFormat.RGB24:
                case TextureFormat.RGB565:
                case TextureFormat.R16:
                case TextureFormat.R8:
                case TextureFormat.DXT1:
                case TextureFormat.RHalf:
                case TextureFormat.RGHalf:
                case TextureFormat.RFloat:
                case TextureFormat.RGFloat:
                    return false;
                default:
                    return true;
            }
        }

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
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = Store(color);
        }

        public Color[] GetPixels()
        {
            Color[] result = new Color[m_Pixels.Length];
            for (int i = 0; i < result.Length; i++) result[i] = m_Pixels[i];
            return result;
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    result[j * blockWidth + i] = GetPixel(x + i, y + j);
            return result;
        }

        public void SetPixels(Color[] colors)
        {
            CheckSize(colors.Length);
            for (int i = 0; i < colors.Length; i++) m_Pixels[i] = Store(colors[i]);
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least blockWidth*blockHeight.");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    SetPixel(x + i, y + j, colors[j * blockWidth + i]);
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
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        public bool Resize(int width, int height)
        {
            m_Width = width;
            m_Height = height;
            m_Pixels = new Color32[width * height];
            if (!HasAlpha(m_Format))
                for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i].a = 255;
            return true;
        }

        // Copies from RenderTexture.active (or the screen, which holds nothing and reads as black) into this
        // texture at (destX, destY); source rows count from the bottom as in Unity.
        public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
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

        private int BytesPerPixel
        {
            get
            {
                switch (m_Format)
                {
                    case TextureFormat.Alpha8:
                    case TextureFormat.R8: return 1;
                    case TextureFormat.RGB24: return 3;
                    case TextureFormat.RGBA32:
                    case TextureFormat.ARGB32:
                    case TextureFormat.BGRA32: return 4;
                    default: throw new NotSupportedException("Raw texture data of format " + m_Format + " is not supported by the stand-in.");
                }
            }
        }

        public byte[] GetRawTextureData()
        {
            int bpp = BytesPerPixel;
            byte[] data = new byte[m_Pixels.Length * bpp];
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                Color32 c = m_Pixels[i];
                int o = i * bpp;
                switch (m_Format)
                {
                    case TextureFormat.Alpha8: data[o] = c.a; break;
                    case TextureFormat.R8: data[o] = c.r; break;
                    case TextureFormat.RGB24: data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b; break;
                    case TextureFormat.RGBA32: data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b; data[o + 3] = c.a; break;
                    case TextureFormat.ARGB32: data[o] = c.a; data[o + 1] = c.r; data[o + 2] = c.g; data[o + 3] = c.b; break;
                    case TextureFormat.BGRA32: data[o] = c.b; data[o + 1] = c.g; data[o + 2] = c.r; data[o + 3] = c.a; break;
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
                Color32 c;
                switch (m_Format)
                {
                    case TextureFormat.Alpha8: c = new Color32(0, 0, 0, data[o]); break;
                    case TextureFormat.R8: c = new Color32(data[o], 0, 0, 255); break;
                    case TextureFormat.RGB24: c = new Color32(data[o], data[o + 1], data[o + 2], 255); break;
                    case TextureFormat.RGBA32: c = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]); break;
                    case TextureFormat.ARGB32: c = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]); break;
                    default: c = new Color32(data[o + 2], data[o + 1], data[o], data[o + 3]); break;
                }
                m_Pixels[i] = c;
            }
        }

        // ---- PNG ---------------------------------------------------------------------------------------------

        public bool LoadImage(byte[] data) { return LoadImage(data, false); }

        public bool LoadImage(byte[] data, bool markNonReadable)
        {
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
