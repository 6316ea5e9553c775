// Stand-in for Unity's UnityEngine.RenderTexture and UnityEngine.RenderTextureFormat (engine not available here):
// a render target with a colour buffer in memory. Nothing draws into it except Camera.Render, which clears it to
// the camera's background colour; ReadPixels on Texture2D copies from RenderTexture.active.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Default = 7,
    }

    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> s_TemporaryPool = new List<RenderTexture>();

        static RenderTexture() { EngineHost.AddResetHook(ResetStandIn); }

        private readonly int m_Depth;
        private readonly RenderTextureFormat m_Format;
        private Color32[] m_Buffer;
        private bool m_Created;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width;
            m_Height = height;
            m_Depth = depth;
            m_Format = format;
        }

        public static RenderTexture active { get; set; }

        /// <summary>
        /// This value is only stored; neither the buffer nor the temporary pool uses it, whereas
        /// Unity renders with this many samples.
        /// </summary>
        public int antiAliasing { get; set; } = 1;

        /// <summary>
        /// Always reports success and sets up an opaque-black buffer, whereas Unity's Create
        /// returns false when the texture cannot be made.
        /// </summary>
        public bool Create()
        {
            m_Created = true;
            EnsureBuffer();
            return true;
        }

        public void Release()
        {
            m_Created = false;
            m_Buffer = null;
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default);
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            for (int i = 0; i < s_TemporaryPool.Count; i++)
            {
                RenderTexture rt = s_TemporaryPool[i];
                if (rt && rt.m_Width == width && rt.m_Height == height && rt.m_Depth == depthBuffer && rt.m_Format == format)
                {
                    s_TemporaryPool.RemoveAt(i);
                    return rt;
                }
            }
            RenderTexture created = new RenderTexture(width, height, depthBuffer, format);
            created.name = "TempBuffer " + width + "x" + height;
            created.Create();
            return created;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null || s_TemporaryPool.Contains(temp)) return;
            s_TemporaryPool.Add(temp);
        }

        private void EnsureBuffer()
        {
            int n = m_Width * m_Height;
            if (m_Buffer == null || m_Buffer.Length != n)
            {
                m_Buffer = new Color32[n];
                for (int i = 0; i < n; i++) m_Buffer[i] = new Color32(0, 0, 0, 255);
            }
        }

        internal void Clear(Color color)
        {
            EnsureBuffer();
            Color32 c = color;
            for (int i = 0; i < m_Buffer.Length; i++) m_Buffer[i] = c;
        }

        internal Color32 ReadPixel(int x, int y)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return new Color32(0, 0, 0, 255);
            EnsureBuffer();
            return m_Buffer[y * m_Width + x];
        }

        internal void CopyFrom(RenderTexture source)
        {
            EnsureBuffer();
            for (int y = 0; y < m_Height; y++)
                for (int x = 0; x < m_Width; x++)
                    m_Buffer[y * m_Width + x] = source.ReadPixel(x * source.m_Width / System.Math.Max(1, m_Width), y * source.m_Height / System.Math.Max(1, m_Height));
        }

        private static void ResetStandIn()
        {
            active = null;
            s_TemporaryPool.Clear();
        }
    }
}
