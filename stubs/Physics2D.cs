// Stand-in for Unity's 2D physics (UnityEngine): layers, circle and box colliders, rigidbodies and overlap
// queries. Plain: shapes are axis-aligned (rotation is ignored), there is no gravity and no collision
// response; bodies move by their velocity at each physics step, and a pair of colliders that starts to
// overlap (one of them with a body, their layers not ignoring each other) sends OnCollisionEnter2D, or
// OnTriggerEnter2D when either is a trigger, to the behaviours of both objects.
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public struct LayerMask
    {
        internal static readonly string[] names = new string[32];
        internal static void Reset()
        {
            Array.Clear(names, 0, 32);
            names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[4] = "Water"; names[5] = "UI";
        }
        static LayerMask() => Reset();

        private int mask;
        public int value { get => mask; set => mask = value; }
        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int i) => new LayerMask { mask = i };

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < 32; i++) if (names[i] == layerName) return i;
            return -1;
        }
        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
            return m;
        }
    }

    public abstract class Collider2D : Behaviour
    {
        [SerializeField] private bool m_IsTrigger;
        [SerializeField] private Vector2 m_Offset;
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public Vector2 offset { get => m_Offset; set => m_Offset = value; }
        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                    if (t.gameObject.GetComponent<Rigidbody2D>() is Rigidbody2D rb) return rb;
                return null;
            }
        }
        internal Vector2 Center
        {
            get { Vector3 s = transform.lossyScale; return (Vector2)transform.position + new Vector2(offset.x * s.x, offset.y * s.y); }
        }
        internal abstract float Distance(Vector2 point); // 0 inside
        internal abstract bool Overlaps(Collider2D other);
        public abstract Vector2 ClosestPoint(Vector2 position);
    }

    public sealed class CircleCollider2D : Collider2D
    {
        [SerializeField] private float m_Radius = 0.5f;
        public float radius { get => m_Radius; set => m_Radius = value; }
        internal float WorldRadius { get { Vector3 s = transform.lossyScale; return m_Radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)); } }
        internal override float Distance(Vector2 point) => Mathf.Max(0f, Vector2.Distance(point, Center) - WorldRadius);
        internal override bool Overlaps(Collider2D other) => other.Distance(Center) <= WorldRadius;
        public override Vector2 ClosestPoint(Vector2 position)
        {
            Vector2 d = position - Center;
            return d.magnitude <= WorldRadius ? position : Center + d.normalized * WorldRadius;
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        [SerializeField] private Vector2 m_Size = Vector2.one;
        public Vector2 size { get => m_Size; set => m_Size = value; }
        internal Vector2 Half { get { Vector3 s = transform.lossyScale; return new Vector2(Mathf.Abs(m_Size.x * s.x), Mathf.Abs(m_Size.y * s.y)) / 2f; } }
        public override Vector2 ClosestPoint(Vector2 p)
        {
            Vector2 c = Center, h = Half;
            return new Vector2(Mathf.Clamp(p.x, c.x - h.x, c.x + h.x), Mathf.Clamp(p.y, c.y - h.y, c.y + h.y));
        }
        internal override float Distance(Vector2 point) => Vector2.Distance(point, ClosestPoint(point));
        internal override bool Overlaps(Collider2D other)
        {
            if (other is BoxCollider2D b)
            {
                Vector2 d = b.Center - Center, s = Half + b.Half;
                return Mathf.Abs(d.x) <= s.x && Mathf.Abs(d.y) <= s.y;
            }
            return other.Overlaps(this);
        }
    }

    /// <summary>
    /// Every body here behaves as dynamic. There is no bodyType or isKinematic, and AddForce has no
    /// ForceMode2D argument, so impulses can't be applied as they can in Unity.
    /// </summary>
    public sealed class Rigidbody2D : Component
    {
        [SerializeField] private Vector2 m_Velocity;
        [SerializeField] private float m_Drag;
        [SerializeField] private float m_GravityScale = 1f;
        [SerializeField] private float m_Mass = 1f;
        private Vector2 pendingForce;
        public Vector2 velocity { get => m_Velocity; set => m_Velocity = value; }
        public float drag { get => m_Drag; set => m_Drag = value; }
        /// Kept, but this top-down stand-in applies no gravity.
        public float gravityScale { get => m_GravityScale; set => m_GravityScale = value; }
        public void AddForce(Vector2 force) => pendingForce += force;
        internal void Step(float dt)
        {
            m_Velocity += pendingForce * dt / m_Mass;
            pendingForce = Vector2.zero;
            m_Velocity *= 1f / (1f + dt * m_Drag);
            transform.position += (Vector3)(m_Velocity * dt);
        }
    }

    /// <summary>
    /// Carries only the other collider. Unity's Collision2D also gives contact points, relative
    /// velocity and the other rigidbody.
    /// </summary>
    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;
        internal static readonly bool[,] ignored = new bool[32, 32];
        private static HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();
        internal static void Reset() { Array.Clear(ignored, 0, ignored.Length); contacts.Clear(); }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) { ignored[layer1, layer2] = ignore; ignored[layer2, layer1] = ignore; }

        internal static List<Collider2D> LiveColliders()
        {
            var list = new List<Collider2D>();
            foreach (var go in Host.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.components) if (c is Collider2D col && !col.destroyed && col.enabled) list.Add(col);
            }
            return list;
        }

        /// <summary>
        /// Returns the first hit in scene order. Unity instead returns the hit with the lowest z.
        /// </summary>
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            var all = OverlapCircleAll(point, radius, layerMask);
            return all.Length > 0 ? all[0] : null;
        }
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<Collider2D>();
            foreach (var c in LiveColliders())
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && c.Distance(point) <= radius) hits.Add(c);
            return hits.ToArray();
        }

        /// One physics step: bodies move, then new overlaps send their enter messages.
        internal static void Step(float dt)
        {
            foreach (var go in Host.SceneObjects())
                if (go.activeInHierarchy && go.GetComponent<Rigidbody2D>() is Rigidbody2D rb) rb.Step(dt);
            var cols = LiveColliders();
            var now = new HashSet<(Collider2D, Collider2D)>();
            var entered = new List<(Collider2D, Collider2D)>();
            var bodies = new Dictionary<Collider2D, Rigidbody2D>();
            foreach (var c in cols) bodies[c] = c.attachedRigidbody;
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Collider2D a = cols[i], b = cols[j];
                    if (bodies[a] == null && bodies[b] == null) continue;
                    if (bodies[a] != null && bodies[a] == bodies[b]) continue;
                    if (ignored[a.gameObject.layer, b.gameObject.layer] || !a.Overlaps(b)) continue;
                    now.Add((a, b));
                    if (!contacts.Contains((a, b))) entered.Add((a, b));
                }
            contacts = now;
            foreach (var (a, b) in entered)
            {
                if (a.destroyed || b.destroyed) continue;
                if (a.isTrigger || b.isTrigger)
                {
                    Host.SendMessage(a.gameObject, "OnTriggerEnter2D", b);
                    Host.SendMessage(b.gameObject, "OnTriggerEnter2D", a);
                }
                else
                {
                    Host.SendMessage(a.gameObject, "OnCollisionEnter2D", new Collision2D { collider = b });
                    Host.SendMessage(b.gameObject, "OnCollisionEnter2D", new Collision2D { collider = a });
                }
            }
        }
    }
}
