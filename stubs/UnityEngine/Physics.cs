// Stand-in for Unity: plain physics. Rays, sphere checks and rigidbody moves test enabled colliders on
// running objects: a box or capsule by its world bounds, a mesh collider by its mesh's triangles.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Queries go from Physics through Queryable, which copies the engine's collider list and keeps
    /// only live, enabled colliders that match the layer mask, the trigger rule and the ignored
    /// hierarchy. Each remaining collider answers through its own Raycast or OverlapsSphere, and
    /// the nearest hit wins. A MeshCollider rebuilds its MeshGrid whenever the mesh version or the
    /// transform matrix changes. Step moves each body by casting rays from its collider's bounds,
    /// along X and Z first and then down to the ground.
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }
    [Flags] public enum RigidbodyConstraints { None = 0, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezeRotation = 112 }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Bounds bounds => WorldBounds();

        internal abstract Bounds WorldBounds();

        /// <summary>
        /// Unity tests the collider's real shape. This stub tests only the world axis-aligned
        /// bounds, so a rotated box, or a capsule's rounded ends, counts as the full box around it.
        /// </summary>
        internal virtual bool Raycast(Vector3 origin, Vector3 dir, float maxDistance, out RaycastHit hit)
            => RayBox(WorldBounds(), origin, dir, maxDistance, this, out hit);

        /// <summary>
        /// Like the raycast, this tests the world bounds rather than the collider's real shape,
        /// unlike Unity.
        /// </summary>
        internal virtual bool OverlapsSphere(Vector3 center, float radius)
        {
            var b = WorldBounds();
            var closest = Vector3.Max(b.min, Vector3.Min(b.max, center));
            return (closest - center).sqrMagnitude <= radius * radius;
        }

        protected Bounds LocalBoxToWorld(Vector3 center, Vector3 size)
        {
            var m = transform.localToWorldMatrix;
            var e = size * 0.5f;
            var b = new Bounds(m.MultiplyPoint3x4(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(m.MultiplyPoint3x4(center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            return b;
        }

        /// <summary>Slab test; a ray that starts inside the box does not hit it, as in Unity.</summary>
        internal static bool RayBox(Bounds b, Vector3 origin, Vector3 dir, float maxDistance, Collider col, out RaycastHit hit)
        {
            hit = default;
            float tMin = 0f, tMax = maxDistance;
            int axis = -1;
            float sign = 0f;
            for (int a = 0; a < 3; a++)
            {
                float o = origin[a], d = dir[a], lo = b.min[a], hi = b.max[a];
                if (Mathf.Abs(d) < 1e-8f)
                {
                    if (o < lo || o > hi) return false;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                float near = Mathf.Min(t1, t2), far = Mathf.Max(t1, t2);
                if (near > tMin) { tMin = near; axis = a; sign = d > 0 ? -1f : 1f; }
                tMax = Mathf.Min(tMax, far);
                if (tMin > tMax) return false;
            }
            if (axis < 0) return false;
            var normal = Vector3.zero;
            normal[axis] = sign;
            hit = new RaycastHit { point = origin + dir * tMin, normal = normal, distance = tMin, collider = col };
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds WorldBounds() => LocalBoxToWorld(center, size);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        /// <summary>0, 1 or 2 for the X, Y or Z axis.</summary>
        public int direction { get; set; } = 1;

        internal override Bounds WorldBounds()
        {
            var size = new Vector3(radius * 2f, radius * 2f, radius * 2f);
            size[direction] = Mathf.Max(height, radius * 2f);
            return LocalBoxToWorld(center, size);
        }
    }

    /// <summary>
    /// This has none of the Move, SimpleMove or isGrounded members of Unity's CharacterController.
    /// It acts only as a capsule shape.
    /// </summary>
    public class CharacterController : CapsuleCollider { }

    public class MeshCollider : Collider
    {
        Mesh mesh;
        MeshGrid grid;
        public Mesh sharedMesh { get => mesh; set { mesh = value; grid = null; } }
        /// <summary>
        /// The flag is stored but never read, so a convex mesh collider is still tested triangle by
        /// triangle, unlike Unity, which uses the convex hull.
        /// </summary>
        public bool convex { get; set; }

        internal override Bounds WorldBounds() => Grid()?.bounds ?? new Bounds(transform.position, Vector3.zero);

        internal override bool Raycast(Vector3 origin, Vector3 dir, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            var g = Grid();
            return g != null && g.Raycast(origin, dir, maxDistance, this, out hit);
        }

        internal override bool OverlapsSphere(Vector3 center, float radius)
        {
            var g = Grid();
            return g != null && g.OverlapsSphere(center, radius);
        }

        MeshGrid Grid()
        {
            if (mesh == null) return null;
            var m = transform.localToWorldMatrix;
            if (grid == null || grid.version != mesh.version || grid.matrix != m) grid = new MeshGrid(mesh, m);
            return grid;
        }
    }

    /// <summary>A mesh's triangles in world space, bucketed on a grid over X and Z so rays test only nearby ones.</summary>
    internal sealed class MeshGrid
    {
        public readonly int version;
        public readonly Matrix4x4 matrix;
        public readonly Bounds bounds;
        readonly Vector3[] verts;
        readonly int[] tris;
        readonly List<int>[] cells;
        readonly int nx, nz;
        readonly float cell;
        readonly int[] stamp;
        int query;

        public MeshGrid(Mesh mesh, Matrix4x4 m)
        {
            version = mesh.version;
            matrix = m;
            var local = mesh.verts;
            verts = new Vector3[local.Length];
            for (int i = 0; i < local.Length; i++) verts[i] = m.MultiplyPoint3x4(local[i]);
            tris = mesh.triangles;
            bounds = new Bounds(verts.Length > 0 ? verts[0] : m.MultiplyPoint3x4(Vector3.zero), Vector3.zero);
            foreach (var v in verts) bounds.Encapsulate(v);
            cell = Mathf.Max(0.5f, Mathf.Max(bounds.size.x, bounds.size.z) / 64f);
            nx = Mathf.Max(1, Mathf.CeilToInt(bounds.size.x / cell) + 1);
            nz = Mathf.Max(1, Mathf.CeilToInt(bounds.size.z / cell) + 1);
            cells = new List<int>[nx * nz];
            stamp = new int[tris.Length / 3];
            for (int t = 0; t < tris.Length / 3; t++)
            {
                var a = verts[tris[t * 3]]; var b = verts[tris[t * 3 + 1]]; var c = verts[tris[t * 3 + 2]];
                ForCells(Mathf.Min(a.x, Mathf.Min(b.x, c.x)), Mathf.Max(a.x, Mathf.Max(b.x, c.x)),
                         Mathf.Min(a.z, Mathf.Min(b.z, c.z)), Mathf.Max(a.z, Mathf.Max(b.z, c.z)),
                         i => (cells[i] ??= new List<int>()).Add(t));
            }
        }

        void ForCells(float x0, float x1, float z0, float z1, Action<int> visit)
        {
            int ix0 = Mathf.Clamp(Mathf.FloorToInt((x0 - bounds.min.x) / cell), 0, nx - 1), ix1 = Mathf.Clamp(Mathf.FloorToInt((x1 - bounds.min.x) / cell), 0, nx - 1);
            int iz0 = Mathf.Clamp(Mathf.FloorToInt((z0 - bounds.min.z) / cell), 0, nz - 1), iz1 = Mathf.Clamp(Mathf.FloorToInt((z1 - bounds.min.z) / cell), 0, nz - 1);
            for (int ix = ix0; ix <= ix1; ix++)
                for (int iz = iz0; iz <= iz1; iz++) visit(ix + iz * nx);
        }

        /// <summary>Front faces only (the ray must come against the winding's normal), nearest hit first.</summary>
        public bool Raycast(Vector3 origin, Vector3 dir, float maxDistance, Collider col, out RaycastHit hit)
        {
            hit = default;
            var box = new Bounds(bounds.center, bounds.size + Vector3.one * 0.02f);
            float enter = 0f;
            if (!box.Contains(origin))
            {
                if (!Collider.RayBox(box, origin, dir, maxDistance, null, out var boxHit)) return false;
                enter = boxHit.distance;
            }
            var p0 = origin + dir * enter;
            var p1 = origin + dir * Mathf.Min(maxDistance, enter + box.size.magnitude);
            float best = maxDistance;
            Vector3 normal = Vector3.zero;
            bool found = false;
            query++;
            ForCells(Mathf.Min(p0.x, p1.x), Mathf.Max(p0.x, p1.x), Mathf.Min(p0.z, p1.z), Mathf.Max(p0.z, p1.z), i =>
            {
                if (cells[i] == null) return;
                foreach (int t in cells[i])
                {
                    if (stamp[t] == query) continue;
                    stamp[t] = query;
                    var a = verts[tris[t * 3]]; var b = verts[tris[t * 3 + 1]]; var c = verts[tris[t * 3 + 2]];
                    var n = Vector3.Cross(b - a, c - a);
                    if (Vector3.Dot(n, dir) >= 0f) continue;
                    if (RayTriangle(origin, dir, a, b, c, out float dist) && dist <= best)
                    {
                        best = dist;
                        normal = n.normalized;
                        found = true;
                    }
                }
            });
            if (found) hit = new RaycastHit { point = origin + dir * best, normal = normal, distance = best, collider = col };
            return found;
        }

        static bool RayTriangle(Vector3 o, Vector3 d, Vector3 a, Vector3 b, Vector3 c, out float t)
        {
            t = 0f;
            var e1 = b - a; var e2 = c - a;
            var p = Vector3.Cross(d, e2);
            float det = Vector3.Dot(e1, p);
            if (Mathf.Abs(det) < 1e-9f) return false;
            float inv = 1f / det;
            var s = o - a;
            float u = Vector3.Dot(s, p) * inv;
            if (u < 0f || u > 1f) return false;
            var q = Vector3.Cross(s, e1);
            float v = Vector3.Dot(d, q) * inv;
            if (v < 0f || u + v > 1f) return false;
            t = Vector3.Dot(e2, q) * inv;
            return t >= 0f;
        }

        public bool OverlapsSphere(Vector3 center, float radius)
        {
            bool found = false;
            query++;
            ForCells(center.x - radius, center.x + radius, center.z - radius, center.z + radius, i =>
            {
                if (found || cells[i] == null) return;
                foreach (int t in cells[i])
                {
                    if (stamp[t] == query) continue;
                    stamp[t] = query;
                    var p = ClosestOnTriangle(center, verts[tris[t * 3]], verts[tris[t * 3 + 1]], verts[tris[t * 3 + 2]]);
                    if ((p - center).sqrMagnitude <= radius * radius) { found = true; return; }
                }
            });
            return found;
        }

        static Vector3 ClosestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            var ab = b - a; var ac = c - a; var ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f) return a;
            var bp = p - b;
            float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f) return a + ab * (d1 / (d1 - d3));
            var cp = p - c;
            float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f) return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && d4 - d3 >= 0f && d5 - d6 >= 0f) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            float denom = 1f / (va + vb + vc);
            return a + ab * (vb * denom) + ac * (vc * denom);
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity { get; set; }
        /// <summary>
        /// Step never reads this, so a body's rotation never changes by itself, unlike Unity.
        /// </summary>
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public bool detectCollisions { get; set; } = true;
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        /// <summary>
        /// Interpolation, collision detection mode and constraints are stored but have no effect on
        /// Step, unlike Unity.
        /// </summary>
        public RigidbodyConstraints constraints { get; set; }

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        /// <summary>
        /// This moves the transform at once, while Unity applies MovePosition and MoveRotation
        /// during the next physics step.
        /// </summary>
        public void MovePosition(Vector3 position) => transform.position = position;
        public void MoveRotation(Quaternion rot) => transform.rotation = rot;
    }

    public static class Physics
    {
        /// <summary>
        /// Gravity is fixed here, while Unity lets scripts set it through Physics.gravity.
        /// </summary>
        static readonly Vector3 Gravity = new Vector3(0f, -9.81f, 0f);
        const int DefaultRaycastLayers = ~(1 << 2);
        const float Skin = 0.05f;

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance)
            => Raycast(origin, direction, out _, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
            => Raycast(origin, direction, out hitInfo, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => Raycast(origin, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction, null);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => Hits(origin, direction, maxDistance, layerMask, queryTriggerInteraction, null).ToArray();

        public static bool CheckSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            foreach (var col in Queryable(layerMask, queryTriggerInteraction, null))
                if (col.OverlapsSphere(position, radius)) return true;
            return false;
        }

        /// <summary>Nothing to do: queries here read the transforms as they are.</summary>
        public static void SyncTransforms() { }

        static IEnumerable<Collider> Queryable(int layerMask, QueryTriggerInteraction q, Transform ignore)
        {
            foreach (var col in new List<Collider>(Engine.colliders))
            {
                if (col.destroyed || !col.enabled || !col.gameObject.IsLive) continue;
                if ((layerMask & (1 << col.gameObject.layer)) == 0) continue;
                if (col.isTrigger && q == QueryTriggerInteraction.Ignore) continue;
                if (ignore != null && col.transform.IsChildOf(ignore)) continue;
                yield return col;
            }
        }

        static List<RaycastHit> Hits(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q, Transform ignore)
        {
            var hits = new List<RaycastHit>();
            var dir = direction.normalized;
            if (dir == Vector3.zero) return hits;
            foreach (var col in Queryable(layerMask, q, ignore))
                if (col.Raycast(origin, dir, maxDistance, out var hit)) hits.Add(hit);
            return hits;
        }

        /// <summary>One fixed step: each non-kinematic body falls by gravity and moves by its velocity, stopped
        /// by the colliders in its way (rays from its bounds along each axis), landing on what is below it.</summary>
        internal static void Step(float dt)
        {
            // Bodies here have no mass, drag, friction or bounce, and never push one another,
            // unlike Unity's solver.
            foreach (var rb in new List<Rigidbody>(Engine.bodies))
            {
                if (rb.destroyed || rb.isKinematic || !rb.gameObject.IsLive) continue;
                var v = rb.linearVelocity;
                if (rb.useGravity) v += Gravity * dt;
                var body = rb.detectCollisions ? BodyCollider(rb) : null;
                var move = v * dt;
                if (body != null)
                {
                    move.x = Sweep(rb, body, 0, move.x);
                    move.z = Sweep(rb, body, 2, move.z);
                    if (move.y < 0f)
                    {
                        var b = body.bounds;
                        var from = new Vector3(b.center.x, b.min.y + Skin, b.center.z);
                        if (Raycast(from, Vector3.down, out var ground, Skin - move.y, DefaultRaycastLayers, QueryTriggerInteraction.Ignore, rb.transform))
                        {
                            move.y = ground.point.y - b.min.y;
                            v.y = 0f;
                        }
                    }
                    if (move.x != v.x * dt) v.x = 0f;
                    if (move.z != v.z * dt) v.z = 0f;
                }
                rb.linearVelocity = v;
                rb.transform.position += move;
            }
        }

        static Collider BodyCollider(Rigidbody rb)
        {
            foreach (var col in rb.GetComponentsInChildren<Collider>())
                if (col.enabled && !col.isTrigger) return col;
            return null;
        }

        static float Sweep(Rigidbody rb, Collider body, int axis, float delta)
        {
            if (delta == 0f) return 0f;
            var b = body.bounds;
            var dir = Vector3.zero;
            dir[axis] = Mathf.Sign(delta);
            float reach = b.extents[axis] + Mathf.Abs(delta);
            float allowed = Mathf.Abs(delta);
            foreach (float y in new[] { b.min.y + Skin, b.center.y, b.max.y - Skin })
            {
                var from = new Vector3(b.center.x, y, b.center.z);
                if (Raycast(from, dir, out var hit, reach, DefaultRaycastLayers, QueryTriggerInteraction.Ignore, rb.transform))
                    allowed = Mathf.Min(allowed, Mathf.Max(0f, hit.distance - b.extents[axis] - 0.001f));
            }
            return allowed * Mathf.Sign(delta);
        }

        static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q, Transform ignore)
        {
            hitInfo = default;
            bool found = false;
            foreach (var h in Hits(origin, direction, maxDistance, layerMask, q, ignore))
                if (!found || h.distance < hitInfo.distance) { hitInfo = h; found = true; }
            return found;
        }
    }
}
