// Stand-in for Unity's Physics (plain: ray casts against collider bounds, simple bodies, trigger and collision messages); see README.md.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine.AI;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
        public Transform transform { get { return rigidbody != null ? rigidbody.transform : collider != null ? collider.transform : null; } }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    // What a body touched: the other collider, and where (normal pointing from it toward the receiver).
    public class Collision
    {
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody { get; internal set; }
        public ContactPoint[] contacts { get; internal set; }
        public GameObject gameObject { get { return rigidbody != null ? rigidbody.gameObject : collider.gameObject; } }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        private const float Skin = 0.01f;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;

        private static bool s_Hooked;
        private static Dictionary<(Collider, Collider), Contact> s_Contacts = new Dictionary<(Collider, Collider), Contact>(new Same());

        // Pairs by identity (destroyed colliders all equal null).
        private class Same : IEqualityComparer<(Collider, Collider)>
        {
            public bool Equals((Collider, Collider) x, (Collider, Collider) y) { return ReferenceEquals(x.Item1, y.Item1) && ReferenceEquals(x.Item2, y.Item2); }
            public int GetHashCode((Collider, Collider) p) { return RuntimeHelpers.GetHashCode(p.Item1) * 31 + RuntimeHelpers.GetHashCode(p.Item2); }
        }

        private class Contact
        {
            public bool trigger;
            public Collision toA, toB;
        }

        // A live collider of this step, with its bounds and the topmost body it belongs to.
        private class Entry
        {
            public Collider c;
            public Bounds b;
            public Rigidbody rb, top;
        }

        internal static void Init()
        {
            if (!s_Hooked)
            {
                s_Hooked = true;
                Engine.FixedStep += Step;
            }
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        // Nearest hit among live colliders in the mask; a ray starting inside a collider does not hit it.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = new RaycastHit();
            float len = direction.magnitude, best = maxDistance;
            if (len < 1e-6f)
            {
                return false;
            }
            direction /= len;
            bool triggers = queryTriggerInteraction == QueryTriggerInteraction.Collide || (queryTriggerInteraction == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            bool found = false;
            foreach (Collider c in Active().SelectMany(g => g.GetComponents<Collider>()))
            {
                if ((c.isTrigger && !triggers) || ((1 << c.gameObject.layer) & layerMask) == 0 || !c.Live)
                {
                    continue;
                }
                Bounds b = c.bounds;
                float t;
                Vector3 n;
                // Every shape is tested as its world bounds box here, so a ray hits a sphere,
                // capsule or rotated box at the face of its enclosing box. Unity tests the real
                // shape, so the hit point, normal and distance can differ.
                if (Slab(origin, direction, b.min, b.max, out t, out n) && t <= best)
                {
                    best = t;
                    found = true;
                    hitInfo = new RaycastHit { point = origin + direction * t, normal = n, distance = t, collider = c };
                }
            }
            return found;
        }

        private static float A(Vector3 v, int i)
        {
            return i == 0 ? v.x : i == 1 ? v.y : v.z;
        }

        private static Vector3 Axis(int i, float s)
        {
            return new Vector3(i == 0 ? s : 0f, i == 1 ? s : 0f, i == 2 ? s : 0f);
        }

        private static bool Slab(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float tEnter, out Vector3 normal)
        {
            tEnter = float.NegativeInfinity;
            normal = Vector3.zero;
            float tExit = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float oi = A(o, i), di = A(d, i), lo = A(min, i), hi = A(max, i);
                if (Mathf.Abs(di) < 1e-9f)
                {
                    if (oi < lo || oi > hi)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2)
                {
                    float s = t1;
                    t1 = t2;
                    t2 = s;
                }
                if (t1 > tEnter)
                {
                    tEnter = t1;
                    normal = Axis(i, di > 0f ? -1f : 1f);
                }
                tExit = Mathf.Min(tExit, t2);
            }
            return tEnter >= 0f && tEnter <= tExit;
        }

        private static List<GameObject> Active()
        {
            return Engine.AllGameObjects.Where(g => g.activeInHierarchy).ToList();
        }

        private static List<Collider> Colliders(List<GameObject> objects)
        {
            return objects.SelectMany(g => g.GetComponents<Collider>()).Where(c => c.Live).ToList();
        }

        private static Rigidbody Top(Transform t)
        {
            Rigidbody top = null;
            for (; t != null; t = t.parent)
            {
                top = t.GetComponent<Rigidbody>() ?? top;
            }
            return top;
        }

        // Overlap depth along an axis (negative: apart by that much).
        private static float Depth(Bounds a, Bounds b, int i)
        {
            return Mathf.Min(A(a.max, i), A(b.max, i)) - Mathf.Max(A(a.min, i), A(b.min, i));
        }

        // The axis of least penetration and the normal along it pointing from b toward a.
        private static int Least(Bounds a, Bounds b, out float depth, out Vector3 normal)
        {
            int axis = 0;
            depth = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float d = Depth(a, b, i);
                if (d < depth)
                {
                    depth = d;
                    axis = i;
                }
            }
            normal = Axis(axis, A(a.center, axis) >= A(b.center, axis) ? 1f : -1f);
            return axis;
        }

        private static bool Touch(Bounds a, Bounds b, float skin)
        {
            return Depth(a, b, 0) >= -skin && Depth(a, b, 1) >= -skin && Depth(a, b, 2) >= -skin;
        }

        private static void Step()
        {
            float dt = Time.fixedDeltaTime;
            List<GameObject> objects = Active();
            // Agents move inside the fixed physics step here. Unity moves NavMeshAgents once per
            // rendered frame.
            foreach (NavMeshAgent agent in objects.SelectMany(g => g.GetComponents<NavMeshAgent>()).ToList())
            {
                agent.Step(dt);
            }
            List<Rigidbody> bodies = objects.SelectMany(g => g.GetComponents<Rigidbody>()).Where(r => !r.isKinematic).ToList();
            foreach (Rigidbody r in bodies)
            {
                r.Integrate(dt);
            }
            List<Entry> all = Colliders(objects).Select(c => new Entry { c = c, b = c.bounds, rb = c.attachedRigidbody, top = Top(c.transform) }).ToList();
            foreach (Rigidbody r in bodies.Where(r => r.detectCollisions))
            {
                PushOut(r, all);
            }
            Contacts(all);
        }

        // Moves a body out of the solid colliders its own solid colliders overlap, stopping it along that axis (not along a frozen one).
        private static void PushOut(Rigidbody body, List<Entry> all)
        {
            List<Entry> mine = all.Where(e => e.rb == body).ToList();
            foreach (Entry own in mine.Where(e => !e.c.isTrigger))
            {
                foreach (Entry other in all)
                {
                    // Penetration is resolved along one world axis of the bounds boxes, with no
                    // bounce or friction. Only the part of the velocity pointing into the other
                    // collider is removed, unlike Unity's solver, which uses the real shapes and
                    // physic materials.
                    if (other.c.isTrigger || (other.top != null && other.top == own.top) || other.rb == body || !Touch(own.b, other.b, 0f))
                    {
                        continue;
                    }
                    float depth;
                    Vector3 n;
                    int axis = Least(own.b, other.b, out depth, out n);
                    if (depth <= 0f || !body.Frees(axis))
                    {
                        continue;
                    }
                    // Two movable bodies split the depth evenly here whatever their masses.
                    // Unity's solver shares the correction according to mass.
                    bool shared = other.rb != null && !other.rb.isKinematic && other.rb.Frees(axis);
                    body.position += n * (shared ? depth * 0.5f : depth);
                    Vector3 v = body.velocity;
                    if (Vector3.Dot(v, n) < 0f)
                    {
                        body.velocity = v - n * Vector3.Dot(v, n);
                    }
                    foreach (Entry e in mine)
                    {
                        e.b = e.c.bounds;
                    }
                }
            }
        }

        private static Collision Hit(Entry to, Entry from)
        {
            float depth;
            Vector3 n;
            int axis = Least(to.b, from.b, out depth, out n);
            Vector3 lo = Vector3.Max(to.b.min, from.b.min), hi = Vector3.Min(to.b.max, from.b.max), p = (lo + hi) * 0.5f;
            float face = n == Axis(axis, 1f) ? A(from.b.max, axis) : A(from.b.min, axis);
            p = new Vector3(axis == 0 ? face : p.x, axis == 1 ? face : p.y, axis == 2 ? face : p.z);
            // Each collision here carries a single contact point, at the middle of the box
            // overlap, placed on the other collider's face. Unity reports the contact points of
            // the real shapes and also fills in impulse and relative velocity, which this stub
            // leaves out.
            return new Collision { collider = from.c, rigidbody = from.rb, contacts = new[] { new ContactPoint { point = p, normal = n } } };
        }

        // Enter/Stay/Exit for trigger overlaps (a body on one side) and solid contacts (a moving body on one side).
        private static void Contacts(List<Entry> all)
        {
            var now = new Dictionary<(Collider, Collider), Contact>(new Same());
            var messages = new List<(Collider, string, object)>();
            all = all.OrderBy(e => e.b.min.x).ToList();
            for (int i = 0; i < all.Count; i++)
            {
                for (int j = i + 1; j < all.Count && all[j].b.min.x <= all[i].b.max.x + Skin; j++)
                {
                    Entry a = all[i], b = all[j];
                    bool trigger = a.c.isTrigger || b.c.isTrigger;
                    bool bodied = trigger ? a.rb != null || b.rb != null : (a.rb != null && !a.rb.isKinematic) || (b.rb != null && !b.rb.isKinematic);
                    if (!bodied || (a.top != null && a.top == b.top) || !Touch(a.b, b.b, trigger ? 0f : Skin))
                    {
                        continue;
                    }
                    var key = s_Contacts.ContainsKey((b.c, a.c)) ? (b.c, a.c) : (a.c, b.c);
                    Entry first = key.Item1 == a.c ? a : b, second = first == a ? b : a;
                    Contact c = new Contact { trigger = trigger };
                    if (!trigger)
                    {
                        c.toA = Hit(first, second);
                        c.toB = Hit(second, first);
                    }
                    now[key] = c;
                    string phase = s_Contacts.ContainsKey(key) ? "Stay" : "Enter";
                    messages.Add((first.c, Name(c, phase), trigger ? (object)second.c : c.toA));
                    messages.Add((second.c, Name(c, phase), trigger ? (object)first.c : c.toB));
                }
            }
            foreach (var old in s_Contacts.Where(p => !now.ContainsKey(p.Key)))
            {
                messages.Add((old.Key.Item1, Name(old.Value, "Exit"), old.Value.trigger ? (object)old.Key.Item2 : old.Value.toA));
                messages.Add((old.Key.Item2, Name(old.Value, "Exit"), old.Value.trigger ? (object)old.Key.Item1 : old.Value.toB));
            }
            s_Contacts = now;
            foreach (var m in messages)
            {
                Send(m.Item1, m.Item2, m.Item3);
            }
        }

        private static string Name(Contact c, string phase)
        {
            return (c.trigger ? "OnTrigger" : "OnCollision") + phase;
        }

        // To the collider's object, and to its body's object when that is another one.
        private static void Send(Collider to, string message, object arg)
        {
            if (to == null)
            {
                return;
            }
            GameObject go = to.gameObject;
            Engine.Broadcast(go, message, arg);
            Rigidbody rb = to.attachedRigidbody;
            if (rb != null && rb.gameObject != go)
            {
                Engine.Broadcast(rb.gameObject, message, arg);
            }
        }
    }
}
