// Stand-in for Unity's UnityEngine.GeometryUtility (engine not available here): a camera's six frustum planes
// (left, right, bottom, top, near, far; normals pointing inside) and the plane/box test.
using System;

namespace UnityEngine
{
    public static class GeometryUtility
    {
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            float n = camera.nearClipPlane, f = camera.farClipPlane;
            Vector3 nbl = camera.ViewportToWorldPoint(new Vector3(0f, 0f, n));
            Vector3 nbr = camera.ViewportToWorldPoint(new Vector3(1f, 0f, n));
            Vector3 ntl = camera.ViewportToWorldPoint(new Vector3(0f, 1f, n));
            Vector3 ntr = camera.ViewportToWorldPoint(new Vector3(1f, 1f, n));
            Vector3 fbl = camera.ViewportToWorldPoint(new Vector3(0f, 0f, f));
            Vector3 fbr = camera.ViewportToWorldPoint(new Vector3(1f, 0f, f));
            Vector3 ftl = camera.ViewportToWorldPoint(new Vector3(0f, 1f, f));
            Vector3 ftr = camera.ViewportToWorldPoint(new Vector3(1f, 1f, f));
            Vector3 inside = (nbl + nbr + ntl + ntr + fbl + fbr + ftl + ftr) / 8f;

            return new[]
            {
                Facing(nbl, fbl, ftl, inside),   // left
                Facing(nbr, ftr, fbr, inside),   // right
                Facing(nbl, nbr, fbr, inside),   // bottom
                Facing(ntl, ftl, ftr, inside),   // top
                Facing(nbl, ntl, ntr, inside),   // near
                Facing(fbl, fbr, ftr, inside),   // far
            };
        }

        private static Plane Facing(Vector3 a, Vector3 b, Vector3 c, Vector3 inside)
        {
            Plane p = new Plane(a, b, c);
            if (p.GetDistanceToPoint(inside) < 0f) p = new Plane(-p.normal, -p.distance);
            return p;
        }

        // True when the box is inside or crosses every plane.
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 c = bounds.center, e = bounds.extents;
            foreach (Plane p in planes)
            {
                Vector3 nrm = p.normal;
                float r = e.x * Math.Abs(nrm.x) + e.y * Math.Abs(nrm.y) + e.z * Math.Abs(nrm.z);
                if (Vector3.Dot(nrm, c) + p.distance + r < 0f) return false;
            }
            return true;
        }
    }
}
