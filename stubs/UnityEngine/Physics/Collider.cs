// Stand-in for Unity's colliders (plain: world axis-aligned bounds from the transform and size); see README.md.
namespace UnityEngine
{
    // Abstract here (concrete in Unity) so that [RequireComponent(typeof(Collider))] adds no shapeless collider.
    public abstract class Collider : Component
    {
        static Collider()
        {
            Physics.Init();
        }

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        // The shape's half size along its own axes, unscaled.
        internal abstract Vector3 LocalExtents(Vector3 scale);
        internal abstract Vector3 LocalCenter { get; }

        public Bounds bounds
        {
            // Here the box is built from the transform whatever the enabled state. Unity returns
            // an empty box for a disabled collider or one on an inactive object.
            get
            {
                Transform t = transform;
                Vector3 s = t.lossyScale, e = LocalExtents(new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
                Quaternion r = t.rotation;
                Vector3 c = t.position + r * Vector3.Scale(s, LocalCenter);
                Vector3 ax = r * new Vector3(e.x, 0f, 0f), ay = r * new Vector3(0f, e.y, 0f), az = r * new Vector3(0f, 0f, e.z);
                Vector3 w = new Vector3(Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x), Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y),
                    Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
                return new Bounds(c, w * 2f);
            }
        }

        // Takes part in queries and contacts: enabled, on an active object, and not switched off by its body.
        internal bool Live
        {
            get
            {
                if (!enabled || !gameObject.activeInHierarchy)
                {
                    return false;
                }
                Rigidbody b = attachedRigidbody;
                return b == null || b.detectCollisions;
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Vector3 LocalCenter { get { return center; } }
        internal override Vector3 LocalExtents(Vector3 s) { return Vector3.Scale(size, s) * 0.5f; }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override Vector3 LocalCenter { get { return center; } }
        internal override Vector3 LocalExtents(Vector3 s) { return Vector3.one * (radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z))); }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        internal override Vector3 LocalCenter { get { return center; } }

        internal override Vector3 LocalExtents(Vector3 s)
        {
            float along = direction == 0 ? s.x : direction == 1 ? s.y : s.z;
            float across = direction == 0 ? Mathf.Max(s.y, s.z) : direction == 1 ? Mathf.Max(s.x, s.z) : Mathf.Max(s.x, s.y);
            float r = radius * across, h = Mathf.Max(height * along * 0.5f, r);
            return new Vector3(direction == 0 ? h : r, direction == 1 ? h : r, direction == 2 ? h : r);
        }
    }
}
