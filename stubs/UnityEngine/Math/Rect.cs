// Stand-in for Unity's UnityEngine.Rect (engine not available here): float rectangle (x, y, width, height) with
// Unity's min/max/center accessors and containment test (max edges excluded).
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Rect : IEquatable<Rect>
    {
        private float m_XMin;
        private float m_YMin;
        private float m_Width;
        private float m_Height;

        public Rect(float x, float y, float width, float height) { m_XMin = x; m_YMin = y; m_Width = width; m_Height = height; }

        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax)
        {
            return new Rect(xmin, ymin, xmax - xmin, ymax - ymin);
        }

        public float x { get { return m_XMin; } set { m_XMin = value; } }
        public float y { get { return m_YMin; } set { m_YMin = value; } }
        public float width { get { return m_Width; } set { m_Width = value; } }
        public float height { get { return m_Height; } set { m_Height = value; } }

        public Vector2 position { get { return new Vector2(m_XMin, m_YMin); } set { m_XMin = value.x; m_YMin = value.y; } }
        public Vector2 center { get { return new Vector2(m_XMin + m_Width / 2f, m_YMin + m_Height / 2f); } }
        /// <summary>
        /// Min and max are ordered per axis here, unlike Unity, whose min and max are the raw
        /// position and position plus size. So here Contains still finds points in a rect with a
        /// negative width or height, where Unity's gives false.
        /// </summary>
        public Vector2 min { get { return new Vector2(Math.Min(m_XMin, m_XMin + m_Width), Math.Min(m_YMin, m_YMin + m_Height)); } }
        public Vector2 max { get { return new Vector2(Math.Max(m_XMin, m_XMin + m_Width), Math.Max(m_YMin, m_YMin + m_Height)); } }

        public bool Contains(Vector3 point)
        {
            Vector2 lo = min, hi = max;
            return point.x >= lo.x && point.x < hi.x && point.y >= lo.y && point.y < hi.y;
        }

        public static bool operator ==(Rect lhs, Rect rhs) { return lhs.Equals(rhs); }
        public static bool operator !=(Rect lhs, Rect rhs) { return !lhs.Equals(rhs); }

        public override bool Equals(object other) { return other is Rect r && Equals(r); }
        public bool Equals(Rect other)
        {
            return m_XMin == other.m_XMin && m_YMin == other.m_YMin && m_Width == other.m_Width && m_Height == other.m_Height;
        }
        public override int GetHashCode() { return m_XMin.GetHashCode() ^ (m_Width.GetHashCode() << 2) ^ (m_YMin.GetHashCode() >> 2) ^ (m_Height.GetHashCode() >> 1); }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
        }
    }
}
