// Stand-in for Unity's UnityEngine.Transform (engine not available here): parent/children with sibling order,
// local position/rotation/scale, and world values computed through the parent chain.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        internal Vector3 m_LocalPosition = new Vector3(0f, 0f, 0f);
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = new Vector3(1f, 1f, 1f);

        // ---- hierarchy ---------------------------------------------------------------------------------------

        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, m_Parent)) return;
            if (!ReferenceEquals(p, null) && (p == this || p.IsChildOf(this)))
            {
                Debug.LogError("Cannot set the parent of '" + name + "' to itself or one of its children.");
                return;
            }
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;

            if (!ReferenceEquals(m_Parent, null)) m_Parent.m_Children.Remove(this);
            m_Parent = p;
            if (!ReferenceEquals(p, null))
            {
                p.m_Children.Add(this);
                Engine.SetHierarchyScene(gameObject, p.gameObject.m_SceneHandle, p.gameObject.m_IsAsset);
            }

            if (worldPositionStays)
            {
                rotation = rot;
                position = pos;
                Vector3 ps = ReferenceEquals(p, null) ? new Vector3(1f, 1f, 1f) : p.lossyScale;
                m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            Engine.OnActiveChanged(gameObject, wasActive);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (!ReferenceEquals(t.m_Parent, null)) t = t.m_Parent;
                return t;
            }
        }

        public int childCount { get { return m_Children.Count; } }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_Children.Count) throw new UnityException("Transform child out of bounds");
            return m_Children[index];
        }

        // A child by name, or a path of names separated by '/'.
        public Transform Find(string n)
        {
            if (n == null) return null;
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (Transform c in current.m_Children)
                    if (c.name == part) { next = c; break; }
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; !ReferenceEquals(t, null); t = t.m_Parent)
                if (ReferenceEquals(t, p)) return true;
            return false;
        }

        List<Transform> Siblings
        {
            get { return ReferenceEquals(m_Parent, null) ? null : m_Parent.m_Children; }
        }

        public int GetSiblingIndex()
        {
            List<Transform> s = Siblings;
            return s == null ? Engine.RootIndex(gameObject) : s.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            List<Transform> s = Siblings;
            // A root object keeps its place here, whereas Unity reorders root objects within their
            // scene's hierarchy.
            if (s == null) return;
            s.Remove(this);
            if (index < 0) index = 0;
            if (index > s.Count) index = s.Count;
            s.Insert(index, this);
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }

        // ---- local values ------------------------------------------------------------------------------------

        public virtual Vector3 localPosition
        {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_LocalRotation; }
            set { m_LocalRotation = value; }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; }
        }

        // ---- world values ------------------------------------------------------------------------------------

        public Vector3 position
        {
            get { return ReferenceEquals(m_Parent, null) ? localPosition : m_Parent.TransformPoint(localPosition); }
            set { localPosition = ReferenceEquals(m_Parent, null) ? value : m_Parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return ReferenceEquals(m_Parent, null) ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { localRotation = ReferenceEquals(m_Parent, null) ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        // World scale, ignoring the skew a rotated parent would add.
        public Vector3 lossyScale
        {
            get
            {
                if (ReferenceEquals(m_Parent, null)) return m_LocalScale;
                Vector3 p = m_Parent.lossyScale;
                return new Vector3(p.x * m_LocalScale.x, p.y * m_LocalScale.y, p.z * m_LocalScale.z);
            }
        }

        public Vector3 forward
        {
            get { return rotation * new Vector3(0f, 0f, 1f); }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 right
        {
            get { return rotation * new Vector3(1f, 0f, 0f); }
            set { rotation = Quaternion.FromToRotation(new Vector3(1f, 0f, 0f), value); }
        }

        public Vector3 up
        {
            get { return rotation * new Vector3(0f, 1f, 0f); }
            set { rotation = Quaternion.FromToRotation(new Vector3(0f, 1f, 0f), value); }
        }

        // ---- space conversions -------------------------------------------------------------------------------

        public Vector3 TransformPoint(Vector3 p)
        {
            for (Transform t = this; !ReferenceEquals(t, null); t = t.m_Parent)
                p = t.m_LocalRotation * Mul(t.m_LocalScale, p) + t.localPosition;
            return p;
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (!ReferenceEquals(m_Parent, null)) p = m_Parent.InverseTransformPoint(p);
            return DivV(Quaternion.Inverse(m_LocalRotation) * (p - localPosition), m_LocalScale);
        }

        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 m = Matrix4x4.TRS(localPosition, m_LocalRotation, m_LocalScale);
                return ReferenceEquals(m_Parent, null) ? m : m_Parent.localToWorldMatrix * m;
            }
        }

        // ---- movement ----------------------------------------------------------------------------------------

        public void Translate(Vector3 translation) { Translate(translation, Space.Self); }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position = position + (relativeTo == Space.World ? translation : TransformDirection(translation));
        }

        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }
        public void Translate(float x, float y, float z, Space relativeTo) { Translate(new Vector3(x, y, z), relativeTo); }

        public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = m_LocalRotation * q;
            else rotation = q * rotation;
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) { Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self); }
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) { Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo); }

        public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            Vector3 worldAxis = relativeTo == Space.Self ? TransformDirection(axis) : axis;
            rotation = Quaternion.AngleAxis(angle, worldAxis) * rotation;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Transform target) { LookAt(target.position, new Vector3(0f, 1f, 0f)); }
        public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, new Vector3(0f, 1f, 0f)); }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 d = worldPosition - position;
            if (d.x * d.x + d.y * d.y + d.z * d.z < 1e-10f) return;
            rotation = Quaternion.LookRotation(d, worldUp);
        }

        // ---- helpers -----------------------------------------------------------------------------------------

        static float Div(float a, float b) { return b == 0f ? 0f : a / b; }
        static Vector3 Mul(Vector3 s, Vector3 v) { return new Vector3(s.x * v.x, s.y * v.y, s.z * v.z); }
        static Vector3 DivV(Vector3 v, Vector3 s) { return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z)); }

        internal virtual void CopyFrom(Transform other)
        {
            m_LocalPosition = other.m_LocalPosition;
            m_LocalRotation = other.m_LocalRotation;
            m_LocalScale = other.m_LocalScale;
        }
    }
}
