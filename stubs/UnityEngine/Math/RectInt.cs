// Stand-in for Unity's UnityEngine.RectInt (engine not available here): integer rectangle; max = position + size
// (exclusive), allPositionsWithin walks x inside y.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public struct RectInt : IEquatable<RectInt>
    {
        private int m_XMin;
        private int m_YMin;
        private int m_Width;
        private int m_Height;

        public RectInt(int xMin, int yMin, int width, int height) { m_XMin = xMin; m_YMin = yMin; m_Width = width; m_Height = height; }
        public RectInt(Vector2Int position, Vector2Int size) { m_XMin = position.x; m_YMin = position.y; m_Width = size.x; m_Height = size.y; }

        public int x { get { return m_XMin; } set { m_XMin = value; } }
        public int y { get { return m_YMin; } set { m_YMin = value; } }
        public int width { get { return m_Width; } set { m_Width = value; } }
        public int height { get { return m_Height; } set { m_Height = value; } }

        public Vector2Int position { get { return new Vector2Int(m_XMin, m_YMin); } set { m_XMin = value.x; m_YMin = value.y; } }
        public Vector2Int size { get { return new Vector2Int(m_Width, m_Height); } set { m_Width = value.x; m_Height = value.y; } }
        public Vector2Int min { get { return new Vector2Int(Math.Min(m_XMin, m_XMin + m_Width), Math.Min(m_YMin, m_YMin + m_Height)); } }
        public Vector2Int max { get { return new Vector2Int(Math.Max(m_XMin, m_XMin + m_Width), Math.Max(m_YMin, m_YMin + m_Height)); } }

        public bool Contains(Vector2Int position)
        {
            Vector2Int lo = min, hi = max;
            return position.x >= lo.x && position.y >= lo.y && position.x < hi.x && position.y < hi.y;
        }

        public PositionEnumerator allPositionsWithin { get { return new PositionEnumerator(min, max); } }

        public struct PositionEnumerator : IEnumerator<Vector2Int>
        {
            private readonly Vector2Int m_Min;
            private readonly Vector2Int m_Max;
            private Vector2Int m_Current;

            public PositionEnumerator(Vector2Int min, Vector2Int max)
            {
                m_Min = min;
                m_Max = max;
                m_Current = new Vector2Int(min.x - 1, min.y);
            }

            public PositionEnumerator GetEnumerator() { return this; }

            public bool MoveNext()
            {
                if (m_Min.x >= m_Max.x || m_Current.y >= m_Max.y) return false;
                int nx = m_Current.x + 1, ny = m_Current.y;
                if (nx >= m_Max.x)
                {
                    nx = m_Min.x;
                    ny++;
                }
                m_Current = new Vector2Int(nx, ny);
                return ny < m_Max.y;
            }

            public void Reset() { m_Current = new Vector2Int(m_Min.x - 1, m_Min.y); }
            public Vector2Int Current { get { return m_Current; } }
            object IEnumerator.Current { get { return m_Current; } }
            void IDisposable.Dispose() { }
        }

        public override bool Equals(object other) { return other is RectInt r && Equals(r); }
        public bool Equals(RectInt other)
        {
            return m_XMin == other.m_XMin && m_YMin == other.m_YMin && m_Width == other.m_Width && m_Height == other.m_Height;
        }
        public override int GetHashCode() { return m_XMin ^ (m_YMin << 8) ^ (m_Width << 16) ^ (m_Height << 24); }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(x:{0}, y:{1}, width:{2}, height:{3})", x, y, width, height);
        }
    }
}
