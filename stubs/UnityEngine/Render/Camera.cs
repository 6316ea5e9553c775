// Stand-in for Unity's UnityEngine.Camera (engine not available here): nothing is drawn, but the projection is
// real. The camera looks down its transform's +z (left-handed); points map to viewport (0..1, origin bottom-left)
// and screen pixels through the perspective (vertical fieldOfView) or orthographic (orthographicSize = half
// height) projection, with z the distance along the view direction. The pixel size is the target texture's, or
// the Screen's. Camera.main is the first enabled camera on an active object tagged "MainCamera", or else the
// first enabled camera. Render() clears the target texture to backgroundColor.
using System;

namespace UnityEngine
{
    [Flags]
    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
    }

    public class Camera : Behaviour
    {
        private float m_FieldOfView = 60f;
        private float m_Aspect = -1f;

        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public RenderTexture targetTexture { get; set; }
        public DepthTextureMode depthTextureMode { get; set; }

        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera c in FindObjectsOfType<Camera>())
                {
                    if (!c.isActiveAndEnabled) continue;
                    if (c.CompareTag("MainCamera")) return c;
                    if (first == null) first = c;
                }
                return first;
            }
        }

        private int TargetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        private int TargetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        public int pixelWidth { get { return TargetWidth; } }
        public int pixelHeight { get { return TargetHeight; } }

        public float aspect
        {
            get
            {
                if (m_Aspect > 0f) return m_Aspect;
                return TargetHeight > 0 ? (float)TargetWidth / TargetHeight : 1f;
            }
            set { m_Aspect = value; }
        }

        // Half extents of the view volume at distance z along the view direction.
        private float HalfHeightAt(float z)
        {
            return orthographic ? orthographicSize : (float)Math.Tan(m_FieldOfView * Mathf.Deg2Rad * 0.5f) * z;
        }

        // ---- world <-> viewport ------------------------------------------------------------------------------

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 v = Quaternion.Inverse(t.rotation) * (position - t.position);
            float halfH = orthographic ? orthographicSize : (float)Math.Tan(m_FieldOfView * Mathf.Deg2Rad * 0.5f) * v.z;
            float halfW = halfH * aspect;
            float x = halfW != 0f ? (v.x / halfW + 1f) * 0.5f : 0.5f;
            float y = halfH != 0f ? (v.y / halfH + 1f) * 0.5f : 0.5f;
            return new Vector3(x, y, v.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Transform t = transform;
            float halfH = HalfHeightAt(position.z);
            float halfW = halfH * aspect;
            Vector3 v = new Vector3((position.x * 2f - 1f) * halfW, (position.y * 2f - 1f) * halfH, position.z);
            return t.position + t.rotation * v;
        }

        // ---- viewport <-> screen -----------------------------------------------------------------------------

        private Vector3 ViewportToScreenPoint(Vector3 position)
        {
            return new Vector3(position.x * TargetWidth, position.y * TargetHeight, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            float w = TargetWidth, h = TargetHeight;
            return new Vector3(w != 0f ? position.x / w : 0f, h != 0f ? position.y / h : 0f, position.z);
        }

        // ---- world <-> screen --------------------------------------------------------------------------------

        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }

        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

        // ---- drawing -----------------------------------------------------------------------------------------

        public void Render()
        {
            if (targetTexture != null) targetTexture.Clear(backgroundColor);
        }
    }
}
