// Stand-in for part of the Unity engine (plain axis-aligned 2D physics: bodies, colliders, contacts,
// queries and layers), written for this project from what its scripts call. It is not the engine's code.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum ForceMode2D { Force = 0, Impulse = 1 }

    public class Rigidbody2D : Component
    {
        [SerializeField] float m_Mass = 1f;
        [SerializeField] float m_GravityScale = 1f;
        [SerializeField] bool m_IsKinematic;
        Vector2 mVelocity, mForce, mMoveTarget;
        bool mHasMoveTarget;

        public float mass { get { return m_Mass; } set { m_Mass = value; } }
        public float gravityScale { get { return m_GravityScale; } set { m_GravityScale = value; } }
        public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }
        public Vector2 velocity { get { return mVelocity; } set { mVelocity = value; } }

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        // Forces do nothing to a kinematic body; Force accumulates until the next step, Impulse acts at once.
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse) { if (!m_IsKinematic) mVelocity += force * InverseMass; }
            else mForce += force;
        }

        // No rotation is simulated, so only the linear part of the force counts.
        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force)
        {
            AddForce(force, mode);
        }

        public void MovePosition(Vector2 position)
        {
            mMoveTarget = position;
            mHasMoveTarget = true;
        }

        internal float InverseMass { get { return m_IsKinematic ? 0f : 1f / Mathf.Max(m_Mass, 1e-4f); } }

        /// <summary>
        /// No angular motion and no drag are simulated. Unity's linear drag defaults to zero, so
        /// with default settings the linear motion matches and only rotation is missing.
        /// </summary>
        internal void Integrate(float dt, Vector2 gravity)
        {
            if (!m_IsKinematic) mVelocity += (gravity * m_GravityScale + mForce * InverseMass) * dt;
            mForce = Vector2.zero;
            Vector2 p = position;
            bool moved = false;
            if (mVelocity.x != 0f || mVelocity.y != 0f) { p += mVelocity * dt; moved = true; }
            if (mHasMoveTarget) { p = mMoveTarget; mHasMoveTarget = false; moved = true; }
            if (moved) position = p;
        }

        // Drops the part of the velocity that goes against n (n points away from what was hit), and
        // friction (the default material's 0.4) takes up to 0.4 times that from the sliding speed.
        internal void Stop(Vector2 n)
        {
            if (m_IsKinematic) return;
            float vn = Vector2.Dot(mVelocity, n);
            if (vn >= 0f) return;
            mVelocity -= n * vn;
            var t = new Vector2(-n.y, n.x);
            float vt = Vector2.Dot(mVelocity, t);
            mVelocity -= t * (Mathf.Sign(vt) * Mathf.Min(Mathf.Abs(vt), Friction * -vn));
        }

        const float Friction = 0.4f;
    }

    public class Collider2D : Behaviour
    {
        [SerializeField] bool m_IsTrigger;
        [SerializeField] Vector2 m_Offset;
        int mGeneration;
        Vector2 mLastCenter;
        bool mHasLast;

        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
        public Vector2 offset { get { return m_Offset; } set { m_Offset = value; } }

        // World axis-aligned box of the shape: centre from the offset, size from the scale; no depth.
        public Bounds bounds
        {
            get
            {
                var t = transform;
                // Rotation never widens this box. In Unity the bounds enclose the rotated shape,
                // while here only the scale sets the size.
                Vector3 s = t.lossyScale;
                Vector2 half = HalfSize(Mathf.Abs(s.x), Mathf.Abs(s.y));
                return new Bounds(t.TransformPoint(offset), new Vector3(2f * half.x, 2f * half.y, 0f));
            }
        }

        internal virtual Vector2 HalfSize(float sx, float sy) { return Vector2.zero; }

        // Counts each time the collider stops taking part (disabled, deactivated, destroyed), so that
        // a pair from before is forgotten rather than continued.
        void OnDisable() { mGeneration++; mHasLast = false; }
        internal int Generation { get { return mGeneration; } }

        internal bool TryLastCenter(out Vector2 center) { center = mLastCenter; return mHasLast; }
        internal void SetLastCenter(Vector2 center) { mLastCenter = center; mHasLast = true; }
    }

    public class BoxCollider2D : Collider2D
    {
        [SerializeField] Vector2 m_Size = Vector2.one;
        public Vector2 size { get { return m_Size; } set { m_Size = value; } }
        internal override Vector2 HalfSize(float sx, float sy)
        {
            return new Vector2(Mathf.Abs(m_Size.x) * sx * 0.5f, Mathf.Abs(m_Size.y) * sy * 0.5f);
        }
    }

    public class CircleCollider2D : Collider2D
    {
        [SerializeField] float m_Radius = 0.5f;
        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        /// <summary>
        /// A circle becomes a square with sides twice the scaled radius in every contact and query,
        /// because all of them work on bounds. Unity collides the true circle instead.
        /// </summary>
        internal override Vector2 HalfSize(float sx, float sy)
        {
            float r = Mathf.Abs(m_Radius) * Mathf.Max(sx, sy);
            return new Vector2(r, r);
        }
    }

    public struct ContactPoint2D
    {
        internal ContactPoint2D(Vector2 point, Vector2 normal) { this.point = point; this.normal = normal; }
        public Vector2 point { get; private set; }
        public Vector2 normal { get; private set; }
    }

    public class Collision2D
    {
        internal Collision2D(Collider2D other, Rigidbody2D otherBody, ContactPoint2D[] contacts)
        {
            collider = other;
            rigidbody = otherBody;
            gameObject = otherBody != null ? otherBody.gameObject : other.gameObject;
            this.contacts = contacts;
        }
        public Collider2D collider { get; private set; }
        public Rigidbody2D rigidbody { get; private set; }
        public GameObject gameObject { get; private set; }
        public ContactPoint2D[] contacts { get; private set; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }
        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public struct LayerMask
    {
        [SerializeField] int m_Mask;
        static string[] sNames;

        public int value { get { return m_Mask; } set { m_Mask = value; } }
        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int value) { return new LayerMask { m_Mask = value }; }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            var names = sNames ?? (sNames = LoadNames());
            for (int i = 0; i < names.Length; i++) if (names[i] == layerName) return i;
            return -1;
        }

        // Reads the `layers:` list of ProjectSettings/TagManager.asset (Unity's YAML form), once.
        static string[] LoadNames()
        {
            var names = new string[32];
            string path = FindSettings("TagManager.asset");
            if (path == null)
            {
                string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
                Array.Copy(builtIn, names, builtIn.Length);
                return names;
            }
            bool inLayers = false;
            int index = 0;
            foreach (var raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (!inLayers) { inLayers = line == "layers:"; continue; }
                if (!line.StartsWith("-") || index >= names.Length) break;
                names[index++] = line.Substring(1).Trim().Trim('\'', '"');
            }
            return names;
        }

        internal static string FindSettings(string file)
        {
            string path = Path.Combine(AppContext.BaseDirectory, "ProjectSettings", file);
            if (File.Exists(path)) return path;
            for (var dir = new DirectoryInfo(Directory.GetCurrentDirectory()); dir != null; dir = dir.Parent)
            {
                path = Path.Combine(dir.FullName, "ProjectSettings", file);
                if (File.Exists(path)) return path;
            }
            return null;
        }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);
        // When on, a cast hits a collider that holds its start at distance 0; off unless set.
        public static bool queriesStartInColliders { get; set; }

        const float Touch = 1e-3f;       // boxes this close still touch (keeps resting contacts steady)
        const float Shrink = 1e-4f;      // casts see boxes this much smaller: grazing or touching at the start is no hit
        const float DepthTolerance = 1e-4f;

        // A tracked pair; Normal points from B toward A, Point lies on B's face.
        sealed class Contact
        {
            public Collider2D A, B;
            public Rigidbody2D BodyA, BodyB;
            public int GenA, GenB;
            public bool Trigger;
            public Vector2 Normal, Point;
        }

        static List<Contact> sContacts = new List<Contact>();

        // The layer collision matrix: a word a layer, bit b set where it collides with layer b.
        static uint[] sMatrix;

        // Per-step snapshot of the colliders taking part.
        static List<Collider2D> sCols = new List<Collider2D>();
        static List<Rigidbody2D> sBodies = new List<Rigidbody2D>();
        static Vector2[] sMin = new Vector2[0], sMax = new Vector2[0];

        internal static void ResetState()
        {
            sContacts = new List<Contact>();
            sCols.Clear();
            sBodies.Clear();
            gravity = new Vector2(0f, -9.81f);
            queriesStartInColliders = false;
        }

        // ---- queries ----

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return Cast(origin, Vector2.zero, direction, distance, layerMask, minDepth, maxDepth);
        }

        // The box is swept without rotation: angle is ignored.
        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            var half = new Vector2(Mathf.Abs(size.x) * 0.5f, Mathf.Abs(size.y) * 0.5f);
            return Cast(origin, half, direction, distance, layerMask, minDepth, maxDepth);
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return InCircle(point, radius, layerMask, minDepth, maxDepth).ToArray();
        }

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return Fill(InCircle(point, radius, layerMask, minDepth, maxDepth), results);
        }

        public static int OverlapAreaNonAlloc(Vector2 pointA, Vector2 pointB, Collider2D[] results, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            var lo = new Vector2(Mathf.Min(pointA.x, pointB.x), Mathf.Min(pointA.y, pointB.y));
            var hi = new Vector2(Mathf.Max(pointA.x, pointB.x), Mathf.Max(pointA.y, pointB.y));
            var found = new List<Collider2D>();
            foreach (var c in Candidates(layerMask, minDepth, maxDepth))
            {
                Box(c, out var mn, out var mx);
                if (mn.x <= hi.x && mx.x >= lo.x && mn.y <= hi.y && mx.y >= lo.y) found.Add(c);
            }
            return Fill(found, results);
        }

        static int Fill(List<Collider2D> found, Collider2D[] results)
        {
            if (results == null) return 0;
            int n = Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = found[i];
            return n;
        }

        static List<Collider2D> InCircle(Vector2 p, float radius, int layerMask, float minDepth, float maxDepth)
        {
            var found = new List<Collider2D>();
            foreach (var c in Candidates(layerMask, minDepth, maxDepth))
            {
                Box(c, out var mn, out var mx);
                float dx = Mathf.Max(0f, Mathf.Max(mn.x - p.x, p.x - mx.x));
                float dy = Mathf.Max(0f, Mathf.Max(mn.y - p.y, p.y - mx.y));
                // The test is made against each collider's axis-aligned box, not its shape. For a
                // circle collider that box is larger than the circle, so a point near its corner
                // counts here where Unity would not count it.
                if (dx * dx + dy * dy <= radius * radius) found.Add(c);
            }
            return found;
        }

        // Enabled colliders on active scene objects, on a layer of the mask, with z in [minDepth, maxDepth].
        static List<Collider2D> Candidates(int layerMask, float minDepth, float maxDepth)
        {
            var found = new List<Collider2D>();
            foreach (var c in Engine.ActiveComponents<Collider2D>())
            {
                if (!c.enabled) continue;
                int layer = c.gameObject.layer;
                if (layer < 0 || layer > 31 || (layerMask & (1 << layer)) == 0) continue;
                float z = c.transform.position.z;
                if (z < minDepth - DepthTolerance || z > maxDepth + DepthTolerance) continue;
                found.Add(c);
            }
            return found;
        }

        static void Box(Collider2D c, out Vector2 mn, out Vector2 mx)
        {
            var b = c.bounds;
            mn = b.min;
            mx = b.max;
        }

        // A ray (half = 0) or a swept box against every candidate's box grown by half (less a hair,
        // so that sliding along a face does not hit it). A candidate that holds the start is skipped.
        static RaycastHit2D Cast(Vector2 origin, Vector2 half, Vector2 direction, float distance, int layerMask, float minDepth, float maxDepth)
        {
            var hit = new RaycastHit2D();
            float len = direction.magnitude;
            if (len < 1e-12f || float.IsNaN(len)) return hit;
            Vector2 d = direction / len;
            float best = float.PositiveInfinity;
            foreach (var c in Candidates(layerMask, minDepth, maxDepth))
            {
                Box(c, out var omn, out var omx);
                var grow = new Vector2(half.x - Shrink, half.y - Shrink);
                if (!Slab(origin, d, omn - grow, omx + grow, out float enter, out float exit, out Vector2 normal)) continue;
                if (exit < 0f || (enter < 0f && !queriesStartInColliders)) continue;
                float t = Mathf.Max(enter, 0f);
                if (t > distance || t >= best) continue;
                best = t;
                Vector2 at = origin + d * t;
                Vector2 point = normal.x != 0f
                    ? new Vector2(normal.x > 0f ? omx.x : omn.x, Mid(at.y - half.y, at.y + half.y, omn.y, omx.y))
                    : new Vector2(Mid(at.x - half.x, at.x + half.x, omn.x, omx.x), normal.y > 0f ? omx.y : omn.y);
                hit = new RaycastHit2D { collider = c, point = point, normal = normal, distance = t };
            }
            return hit;
        }

        static float Mid(float a0, float a1, float b0, float b1) { return 0.5f * (Mathf.Max(a0, b0) + Mathf.Min(a1, b1)); }

        static bool Slab(Vector2 o, Vector2 d, Vector2 mn, Vector2 mx, out float enter, out float exit, out Vector2 normal)
        {
            enter = float.NegativeInfinity;
            exit = float.PositiveInfinity;
            normal = Vector2.zero;
            for (int axis = 0; axis < 2; axis++)
            {
                float oa = axis == 0 ? o.x : o.y, da = axis == 0 ? d.x : d.y;
                float lo = axis == 0 ? mn.x : mn.y, hi = axis == 0 ? mx.x : mx.y;
                if (Math.Abs(da) < 1e-9f)
                {
                    if (oa < lo || oa > hi) return false;
                    continue;
                }
                float t1 = (lo - oa) / da, t2 = (hi - oa) / da;
                float near = Math.Min(t1, t2), far = Math.Max(t1, t2);
                if (near > enter)
                {
                    enter = near;
                    float s = da > 0f ? -1f : 1f;
                    normal = axis == 0 ? new Vector2(s, 0f) : new Vector2(0f, s);
                }
                if (far < exit) exit = far;
            }
            return enter <= exit;
        }

        // ---- the step ----

        internal static void Simulate(float dt)
        {
            foreach (var rb in Engine.ActiveComponents<Rigidbody2D>())
                if (rb) rb.Integrate(dt, gravity);

            sCols.Clear();
            sBodies.Clear();
            foreach (var c in Engine.ActiveComponents<Collider2D>())
            {
                if (!c.enabled) continue;
                sCols.Add(c);
                sBodies.Add(BodyOf(c));
            }
            int n = sCols.Count;
            if (sMin.Length < n) { sMin = new Vector2[n * 2]; sMax = new Vector2[n * 2]; }
            for (int i = 0; i < n; i++) Box(sCols[i], out sMin[i], out sMax[i]);

            // Pairs in creation order (i < j); a pair without a body on either side is never looked at.
            var withBody = new List<int>();
            for (int i = 0; i < n; i++) if (!ReferenceEquals(sBodies[i], null)) withBody.Add(i);
            var found = new List<Contact>();
            for (int i = 0; i < n; i++)
            {
                bool own = !ReferenceEquals(sBodies[i], null);
                int first = own ? 0 : withBody.BinarySearch(i + 1);
                if (first < 0) first = ~first;
                int count = own ? n - i - 1 : withBody.Count - first;
                for (int m = 0; m < count; m++)
                {
                    int j = own ? i + 1 + m : withBody[first + m];
                    Rigidbody2D ba = sBodies[i], bb = sBodies[j];
                    if (ReferenceEquals(ba, bb) || !Collides(sCols[i].gameObject.layer, sCols[j].gameObject.layer)) continue;
                    float ox = Overlap(sMin[i].x, sMax[i].x, sMin[j].x, sMax[j].x);
                    float oy = Overlap(sMin[i].y, sMax[i].y, sMin[j].y, sMax[j].y);
                    // Contacts are found from unrotated axis-aligned boxes alone. Rotated or round
                    // objects therefore touch as those boxes, where Unity tests their real shapes.
                    if (ox < -Touch || oy < -Touch) continue;
                    bool trigger = sCols[i].isTrigger || sCols[j].isTrigger;
                    // As in Unity, a solid contact needs a dynamic body on one side; a trigger any body.
                    if (!trigger && !Dynamic(ba) && !Dynamic(bb)) continue;
                    var k = new Contact
                    {
                        A = sCols[i], B = sCols[j], BodyA = ba, BodyB = bb,
                        GenA = sCols[i].Generation, GenB = sCols[j].Generation, Trigger = trigger
                    };
                    if (!trigger) Resolve(k, i, j, ox, oy);
                    found.Add(k);
                }
            }

            for (int i = 0; i < n; i++) sCols[i].SetLastCenter((sMin[i] + sMax[i]) * 0.5f);
            sCols.Clear();
            sBodies.Clear();
            Dispatch(found);
        }

        static float Overlap(float amin, float amax, float bmin, float bmax) { return Mathf.Min(amax, bmax) - Mathf.Max(amin, bmin); }

        static bool Collides(int a, int b)
        {
            var matrix = sMatrix ?? (sMatrix = LoadMatrix());
            return (matrix[a] & (1u << b)) != 0;
        }

        // Reads m_LayerCollisionMatrix of ProjectSettings/Physics2DSettings.asset, once: the words'
        // bytes in hex, each word little-endian. Without the file every pair collides.
        static uint[] LoadMatrix()
        {
            var matrix = new uint[32];
            Array.Fill(matrix, uint.MaxValue);
            string path = LayerMask.FindSettings("Physics2DSettings.asset");
            if (path == null) return matrix;
            foreach (var raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (!line.StartsWith("m_LayerCollisionMatrix:")) continue;
                var bytes = Convert.FromHexString(line.Substring("m_LayerCollisionMatrix:".Length).Trim());
                for (int i = 0; i < matrix.Length && 4 * i + 4 <= bytes.Length; i++)
                    matrix[i] = BinaryPrimitives.ReadUInt32LittleEndian(bytes.AsSpan(4 * i));
            }
            return matrix;
        }

        static bool Dynamic(Rigidbody2D rb) { return rb != null && !rb.isKinematic; }

        static Rigidbody2D BodyOf(Collider2D c)
        {
            for (var t = c.transform; t != null; t = t.parent)
            {
                var rb = t.gameObject.GetComponent<Rigidbody2D>();
                if (rb) return rb;
            }
            return null;
        }

        // Pushes the dynamic side(s) out along one axis to exactly touching and stops their velocity
        // into each other. The axis: the one the boxes came in along (from where they were at the end
        // of the last step), else the one of least overlap; a face hidden by a flush neighbour of the
        // same static group (ground tiles) is never used, so bodies slide over seams.
        static void Resolve(Contact k, int i, int j, float ox, float oy)
        {
            Vector2 ca = (sMin[i] + sMax[i]) * 0.5f, cb = (sMin[j] + sMax[j]) * 0.5f;
            Vector2 da = k.A.TryLastCenter(out var la) ? la - ca : Vector2.zero;
            Vector2 db = k.B.TryLastCenter(out var lb) ? lb - cb : Vector2.zero;
            float pox = Overlap(sMin[i].x + da.x, sMax[i].x + da.x, sMin[j].x + db.x, sMax[j].x + db.x);
            float poy = Overlap(sMin[i].y + da.y, sMax[i].y + da.y, sMin[j].y + db.y, sMax[j].y + db.y);
            bool xin = pox > Touch, yin = poy > Touch;
            bool useX = xin != yin ? yin : ox < oy;

            Vector2 before = (ca + da) - (cb + db);
            Vector2 nx = new Vector2(Side(before.x, ca.x - cb.x), 0f), ny = new Vector2(0f, Side(before.y, ca.y - cb.y));
            if (Hidden(useX ? nx : ny, i, j) && !Hidden(useX ? ny : nx, i, j)) useX = !useX;
            Vector2 normal = useX ? nx : ny;

            float depth = Mathf.Max(useX ? ox : oy, 0f);
            float wa = Dynamic(k.BodyA) ? k.BodyA.InverseMass : 0f, wb = Dynamic(k.BodyB) ? k.BodyB.InverseMass : 0f;
            if (depth > 0f && wa + wb > 0f)
            {
                if (wa > 0f) Shift(k.BodyA, normal * (depth * wa / (wa + wb)));
                if (wb > 0f) Shift(k.BodyB, Flip(normal) * (depth * wb / (wa + wb)));
            }
            if (Dynamic(k.BodyA)) k.BodyA.Stop(normal);
            if (Dynamic(k.BodyB)) k.BodyB.Stop(Flip(normal));

            k.Normal = normal;
            k.Point = useX
                ? new Vector2(normal.x > 0f ? sMax[j].x : sMin[j].x, Mid(sMin[i].y, sMax[i].y, sMin[j].y, sMax[j].y))
                : new Vector2(Mid(sMin[i].x, sMax[i].x, sMin[j].x, sMax[j].x), normal.y > 0f ? sMax[j].y : sMin[j].y);
        }

        static Vector2 Flip(Vector2 v) { return new Vector2(0f - v.x, 0f - v.y); }    // no -0 components

        static float Side(float before, float now)
        {
            if (before != 0f) return before > 0f ? 1f : -1f;
            return now >= 0f ? 1f : -1f;
        }

        // True when the face of a non-dynamic side, the one facing the other side across normal
        // (normal points from B=j toward A=i), is covered by another solid collider of its own group.
        static bool Hidden(Vector2 normal, int i, int j)
        {
            return (!Dynamic(sBodies[j]) && Covered(j, i, normal)) || (!Dynamic(sBodies[i]) && Covered(i, j, Flip(normal)));
        }

        static bool Covered(int s, int other, Vector2 toOther)
        {
            const float Reach = 5f * Touch;
            Vector2 p = toOther.x != 0f
                ? new Vector2(toOther.x > 0f ? sMax[s].x + Reach : sMin[s].x - Reach, Mid(sMin[s].y, sMax[s].y, sMin[other].y, sMax[other].y))
                : new Vector2(Mid(sMin[s].x, sMax[s].x, sMin[other].x, sMax[other].x), toOther.y > 0f ? sMax[s].y + Reach : sMin[s].y - Reach);
            for (int c = 0; c < sCols.Count; c++)
            {
                if (p.x < sMin[c].x - Touch || p.x > sMax[c].x + Touch || p.y < sMin[c].y - Touch || p.y > sMax[c].y + Touch) continue;
                if (c != s && c != other && !sCols[c].isTrigger && ReferenceEquals(sBodies[c], sBodies[s])) return true;
            }
            return false;
        }

        static void Shift(Rigidbody2D rb, Vector2 delta)
        {
            rb.position = rb.position + delta;
            for (int c = 0; c < sBodies.Count; c++)
                if (ReferenceEquals(sBodies[c], rb)) { sMin[c] += delta; sMax[c] += delta; }
        }

        // ---- messages ----

        sealed class PairComparer : IEqualityComparer<Contact>
        {
            public bool Equals(Contact x, Contact y)
            {
                return x.Trigger == y.Trigger &&
                       ((ReferenceEquals(x.A, y.A) && ReferenceEquals(x.B, y.B)) || (ReferenceEquals(x.A, y.B) && ReferenceEquals(x.B, y.A)));
            }
            public int GetHashCode(Contact c) { return RuntimeHelpers.GetHashCode(c.A) ^ RuntimeHelpers.GetHashCode(c.B); }
        }

        static readonly ContactPoint2D[] NoContacts = new ContactPoint2D[0];

        // Enter for new pairs, Stay for continuing ones, then Exit for pairs that ended while both
        // colliders still take part; a pair with a collider that left (disabled, inactive,
        // destroyed) is forgotten without a message.
        static void Dispatch(List<Contact> found)
        {
            var old = new Dictionary<Contact, Contact>(new PairComparer());
            foreach (var c in sContacts) old[c] = c;
            sContacts = found;
            foreach (var k in found)
            {
                bool stay = old.TryGetValue(k, out var prev) && Gen(prev, k.A) == k.GenA && Gen(prev, k.B) == k.GenB;
                old.Remove(k);
                Send(k, stay ? "Stay" : "Enter");
            }
            // When a pair ended because a collider was disabled, deactivated or destroyed,
            // Deliver's Alive check drops its Exit. In Unity, Physics2D.callbacksOnDisable, which
            // is on by default, still sends the Exit message in that case.
            foreach (var prev in old.Values) Send(prev, "Exit");
        }

        static int Gen(Contact c, Collider2D which) { return ReferenceEquals(c.A, which) ? c.GenA : c.GenB; }

        static bool Alive(Collider2D c, int generation)
        {
            return c && c.enabled && c.gameObject.activeInHierarchy && c.Generation == generation;
        }

        static bool Alive(Contact k) { return Alive(k.A, k.GenA) && Alive(k.B, k.GenB); }

        static void Send(Contact k, string phase)
        {
            string message = (k.Trigger ? "OnTrigger" : "OnCollision") + phase + "2D";
            bool exit = phase == "Exit";
            object toA = k.Trigger ? (object)k.B
                : new Collision2D(k.B, k.BodyB, exit ? NoContacts : new[] { new ContactPoint2D(k.Point, k.Normal) });
            Deliver(k, k.A, k.BodyA, message, toA);
            object toB = k.Trigger ? (object)k.A
                : new Collision2D(k.A, k.BodyA, exit ? NoContacts : new[] { new ContactPoint2D(k.Point, Flip(k.Normal)) });
            Deliver(k, k.B, k.BodyB, message, toB);
        }

        static void Deliver(Contact k, Collider2D self, Rigidbody2D body, string message, object arg)
        {
            if (!Alive(k)) return;
            var go = self.gameObject;
            Engine.SendMessage(go, message, arg);
            if (body && !ReferenceEquals(body.gameObject, go) && Alive(k) && body.gameObject.activeInHierarchy)
                Engine.SendMessage(body.gameObject, message, arg);
        }
    }
}
