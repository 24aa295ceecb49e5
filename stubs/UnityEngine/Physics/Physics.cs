// Stand-in for the game engine's physics queries (UnityEngine): Raycast, Linecast and SphereCast against the box, sphere and mesh colliders, RaycastHit, LayerMask.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public int triangleIndex;
        public Collider collider;
    }

    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Body", "Ghost", "Statel", "Handle", "Connector" };

        /// <summary>
        /// Names come from the fixed table above, not the project's layer settings. A name missing
        /// from the table, including one the engine project defines beyond index 12, gives -1 here.
        /// The empty string gives -1 even though it appears in the table.
        /// </summary>
        public static int NameToLayer(string name)
        {
            return string.IsNullOrEmpty(name) ? -1 : Array.IndexOf(names, name);
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0) mask |= 1 << l;
            }
            return mask;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(ray, 0f, maxDistance, layerMask, out hitInfo);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(new Ray(origin, direction), 0f, maxDistance, layerMask, out hitInfo);
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers)
        {
            return Cast(new Ray(start, end - start), 0f, (end - start).magnitude, layerMask, out hitInfo);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(new Ray(origin, direction), radius, maxDistance, layerMask, out hitInfo);
        }

        // Nearest hit over every enabled collider on an active object whose layer is in the mask.
        static bool Cast(Ray ray, float radius, float maxDistance, int layerMask, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0)
                    continue;
                RaycastHit h;
                bool ok = radius > 0f ? c.SweepSphere(ray, radius, maxDistance, out h) : c.Raycast(ray, out h, maxDistance);
                if (ok && (!found || h.distance < hitInfo.distance))
                {
                    hitInfo = h;
                    found = true;
                }
            }
            return found;
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;

        // World-space axis-aligned bounds of the shape, set by Prepare.
        internal Vector3 boundsMin, boundsMax;

        // Ray against the shape; a ray that starts inside a closed shape does not hit it.
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            float t;
            Vector3 n;
            int tri;
            if (!Prepare() || !RayShape(ray, out t, out n, out tri) || t > maxDistance)
                return false;
            hitInfo = new RaycastHit { point = ray.GetPoint(t), normal = n, distance = t, triangleIndex = tri, collider = this };
            return true;
        }

        // Sphere swept along the ray, stepped by the distance to the shape from where it enters the bounds grown by
        // the radius; shapes the sphere overlaps at its start are skipped.
        internal bool SweepSphere(Ray ray, float radius, float maxDistance, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            Vector3 closest, r3 = Vector3.one * radius;
            float t, tExit;
            if (!Prepare() || Distance(ray.origin, out closest) <= radius
                || !Slab(ray, (boundsMin + boundsMax) * 0.5f, WorldAxes, (boundsMax - boundsMin) * 0.5f + r3, out t, out tExit)
                || tExit < 0f || t > maxDistance)
                return false;
            // Marches at most 200 steps and counts a hit once the sphere is within 1e-4 of the
            // surface. A long grazing path can run out of steps and report no hit, and the
            // reported distance is only near the true contact. The engine's sweep has no such step
            // limit.
            for (int i = 0; i < 200 && t <= maxDistance; i++)
            {
                Vector3 p = ray.GetPoint(Math.Max(t, 0f));
                float d = Distance(p, out closest) - radius;
                if (d < 1e-4f)
                {
                    hitInfo = new RaycastHit { point = closest, normal = (p - closest).normalized, distance = Math.Max(t, 0f), triangleIndex = -1, collider = this };
                    return true;
                }
                t = Math.Max(t, 0f) + d;
            }
            return false;
        }

        internal static readonly Vector3[] WorldAxes = { Vector3.right, Vector3.up, Vector3.forward };

        // Ray against an oriented box (centre, unit axes, half sizes): entry and exit distances and the entry face's normal.
        internal static bool Slab(Ray ray, Vector3 c, Vector3[] ax, Vector3 half, out float tMin, out float tMax, out Vector3 normal)
        {
            tMin = float.NegativeInfinity; tMax = float.PositiveInfinity; normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                float e = Vector3.Dot(ax[i], c - ray.origin), f = Vector3.Dot(ax[i], ray.direction);
                if (Math.Abs(f) < 1e-9f)
                {
                    if (Math.Abs(e) > half[i]) return false;
                    continue;
                }
                float t1 = (e - half[i]) / f, t2 = (e + half[i]) / f;
                if (t1 > t2) { float x = t1; t1 = t2; t2 = x; }
                if (t1 > tMin) { tMin = t1; normal = f > 0 ? -ax[i] : ax[i]; }
                tMax = Math.Min(tMax, t2);
            }
            return tMin <= tMax;
        }

        internal static bool Slab(Ray ray, Vector3 c, Vector3[] ax, Vector3 half, out float tMin, out float tMax)
        {
            Vector3 n;
            return Slab(ray, c, ax, half, out tMin, out tMax, out n);
        }

        // Computes the world-space shape for one query; false when there is nothing to hit.
        internal virtual bool Prepare() { return false; }

        internal virtual bool RayShape(Ray ray, out float t, out Vector3 normal, out int triangle)
        {
            t = 0f; normal = Vector3.zero; triangle = -1;
            return false;
        }

        internal virtual float Distance(Vector3 p, out Vector3 closest)
        {
            closest = p;
            return float.MaxValue;
        }
    }

    public class BoxCollider : Collider
    {
        Vector3 _center, _size = Vector3.one;
        bool fitted;
        Vector3 wc, wHalf;
        Vector3[] wAxes;

        // Like the engine, a box added to an object with a mesh fits the mesh's bounds (done on first use).
        void Fit()
        {
            if (fitted) return;
            fitted = true;
            MeshFilter mf = GetComponent<MeshFilter>();
            if (mf != null && mf.sharedMesh != null)
            {
                _center = mf.sharedMesh.bounds.center;
                _size = mf.sharedMesh.bounds.size;
            }
        }

        public Vector3 center { get { Fit(); return _center; } set { Fit(); _center = value; } }
        public Vector3 size { get { Fit(); return _size; } set { Fit(); _size = value; } }

        // The oriented box in world space: centre, unit axes and half sizes.
        internal override bool Prepare()
        {
            Quaternion r = transform.rotation;
            Vector3 s = Vector3.Scale(size, transform.lossyScale);
            wc = transform.TransformPoint(center);
            wAxes = new[] { r * Vector3.right, r * Vector3.up, r * Vector3.forward };
            wHalf = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)) * 0.5f;
            Vector3 ext = Vector3.zero;
            for (int i = 0; i < 3; i++)
                ext += new Vector3(Math.Abs(wAxes[i].x), Math.Abs(wAxes[i].y), Math.Abs(wAxes[i].z)) * wHalf[i];
            boundsMin = wc - ext;
            boundsMax = wc + ext;
            return true;
        }

        internal override bool RayShape(Ray ray, out float t, out Vector3 normal, out int triangle)
        {
            float tMax;
            triangle = -1;
            Vector3 d = ray.origin - wc;
            bool inside = Math.Abs(Vector3.Dot(d, wAxes[0])) <= wHalf.x && Math.Abs(Vector3.Dot(d, wAxes[1])) <= wHalf.y
                && Math.Abs(Vector3.Dot(d, wAxes[2])) <= wHalf.z;
            return Slab(ray, wc, wAxes, wHalf, out t, out tMax, out normal) && !inside && t >= 0f;
        }

        internal override float Distance(Vector3 p, out Vector3 closest)
        {
            closest = wc;
            for (int i = 0; i < 3; i++)
                closest += wAxes[i] * Mathf.Clamp(Vector3.Dot(p - wc, wAxes[i]), -wHalf[i], wHalf[i]);
            return (p - closest).magnitude;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        Vector3 wc;
        float wr;

        internal override bool Prepare()
        {
            Vector3 s = transform.lossyScale;
            wc = transform.TransformPoint(center);
            wr = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            boundsMin = wc - Vector3.one * wr;
            boundsMax = wc + Vector3.one * wr;
            return true;
        }

        internal override bool RayShape(Ray ray, out float t, out Vector3 normal, out int triangle)
        {
            t = 0f; normal = Vector3.zero; triangle = -1;
            Vector3 oc = ray.origin - wc;
            float b = Vector3.Dot(oc, ray.direction), q = oc.sqrMagnitude - wr * wr;
            if (q <= 0f || b > 0f || b * b - q < 0f)
                return false;
            t = -b - (float)Math.Sqrt(b * b - q);
            normal = (ray.GetPoint(t) - wc).normalized;
            return true;
        }

        internal override float Distance(Vector3 p, out Vector3 closest)
        {
            closest = wc + (p - wc).normalized * wr;
            return Math.Max(0f, (p - wc).magnitude - wr);
        }
    }

    public class MeshCollider : Collider
    {
        Mesh _mesh;
        bool meshSet;
        List<Vector3[]> tris = new List<Vector3[]>();

        // Kept only: queries use the mesh's own triangles, which is the hull for the flat or convex meshes used.
        public bool convex;

        // Like the engine, a mesh collider takes the object's mesh unless one is given.
        public Mesh sharedMesh
        {
            get
            {
                // Until the mesh is set, this reads the object's MeshFilter on every access, so a
                // later change to the filter's mesh shows up in queries. The engine copies the
                // filter's mesh once, when the collider is added.
                if (!meshSet)
                {
                    MeshFilter mf = GetComponent<MeshFilter>();
                    return mf != null ? mf.sharedMesh : null;
                }
                return _mesh;
            }
            set { _mesh = value; meshSet = true; }
        }

        // The mesh's triangles in world space.
        internal override bool Prepare()
        {
            tris.Clear();
            Mesh m = sharedMesh;
            if (m == null || m.vertexCount == 0) return false;
            Vector3[] v = m.vertices;
            int[] t = m.triangles;
            for (int i = 0; i < v.Length; i++)
                v[i] = transform.TransformPoint(v[i]);
            for (int i = 0; i + 2 < t.Length; i += 3)
                tris.Add(new[] { v[t[i]], v[t[i + 1]], v[t[i + 2]] });
            boundsMin = boundsMax = v[0];
            foreach (Vector3 p in v) { boundsMin = Vector3.Min(boundsMin, p); boundsMax = Vector3.Max(boundsMax, p); }
            return tris.Count > 0;
        }

        // Both faces of each triangle are hit; the normal faces the ray's origin.
        internal override bool RayShape(Ray ray, out float t, out Vector3 normal, out int triangle)
        {
            // The engine, with its default query settings, does not hit the back faces of a mesh
            // collider. Here a ray that meets a triangle from behind still reports it.
            t = float.MaxValue; normal = Vector3.zero; triangle = -1;
            for (int i = 0; i < tris.Count; i++)
            {
                Vector3 a = tris[i][0], e1 = tris[i][1] - a, e2 = tris[i][2] - a;
                Vector3 p = Vector3.Cross(ray.direction, e2);
                float det = Vector3.Dot(e1, p);
                if (Math.Abs(det) < 1e-12f) continue;
                Vector3 s = ray.origin - a;
                float u = Vector3.Dot(s, p) / det;
                if (u < 0f || u > 1f) continue;
                Vector3 q = Vector3.Cross(s, e1);
                float w = Vector3.Dot(ray.direction, q) / det, d = Vector3.Dot(e2, q) / det;
                if (w < 0f || u + w > 1f || d < 0f || d >= t) continue;
                t = d;
                triangle = i;
                normal = Vector3.Cross(e1, e2).normalized;
                if (Vector3.Dot(normal, ray.direction) > 0f) normal = -normal;
            }
            return triangle >= 0;
        }

        internal override float Distance(Vector3 p, out Vector3 closest)
        {
            float best = float.MaxValue;
            closest = p;
            foreach (Vector3[] tri in tris)
            {
                Vector3 c = ClosestOnTriangle(p, tri[0], tri[1], tri[2]);
                float d = (p - c).magnitude;
                if (d < best) { best = d; closest = c; }
            }
            return best;
        }

        static Vector3 ClosestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 n = Vector3.Cross(b - a, c - a);
            if (n.sqrMagnitude > 1e-12f)
            {
                Vector3 q = p - n * (Vector3.Dot(p - a, n) / n.sqrMagnitude);
                if (Vector3.Dot(Vector3.Cross(b - a, q - a), n) >= 0f && Vector3.Dot(Vector3.Cross(c - b, q - b), n) >= 0f
                    && Vector3.Dot(Vector3.Cross(a - c, q - c), n) >= 0f)
                    return q;
            }
            Vector3 best = ClosestOnSegment(p, a, b), o = ClosestOnSegment(p, b, c);
            if ((p - o).sqrMagnitude < (p - best).sqrMagnitude) best = o;
            o = ClosestOnSegment(p, c, a);
            return (p - o).sqrMagnitude < (p - best).sqrMagnitude ? o : best;
        }

        static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float lenSq = ab.sqrMagnitude;
            return lenSq < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / lenSq);
        }
    }

    /// <summary>
    /// Has no shape: Prepare is the base one that returns false, so Raycast, Linecast and
    /// SphereCast never hit it. The engine's controller is a capsule that these queries can hit.
    /// </summary>
    public class CharacterController : Collider
    {
        // Moves by the horizontal speed over this frame; like the engine, the vertical speed is ignored.
        public bool SimpleMove(Vector3 speed)
        {
            // The engine applies gravity, stops at colliders and returns whether the controller is
            // grounded. Here the transform moves straight through everything, and the method
            // always returns true.
            transform.position += new Vector3(speed.x, 0f, speed.z) * Time.deltaTime;
            return true;
        }
    }
}
