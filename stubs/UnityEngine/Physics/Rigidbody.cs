// Stand-in for Unity's Rigidbody (plain: gravity, velocity and push-out from solid colliders, no rotation dynamics); see README.md.
using System;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    public class Rigidbody : Component
    {
        static Rigidbody()
        {
            Physics.Init();
        }

        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; } = true;
        public RigidbodyConstraints constraints { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic)
            {
                return;
            }
            if (mode == ForceMode.Force || mode == ForceMode.Impulse)
            {
                force /= mass;
            }
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration)
            {
                force *= Time.fixedDeltaTime;
            }
            // The change lands on velocity at once here. Unity gathers Force and Acceleration
            // inputs and changes velocity only during the next physics step, so reading velocity
            // straight after the call gives a different value.
            velocity += force;
        }

        // One fixed step of motion: gravity, drag, velocity, frozen axes.
        internal void Integrate(float dt)
        {
            RigidbodyConstraints c = constraints;
            // Only the position freezes are read here. No rotation is simulated, so the rotation
            // freeze flags have no effect.
            Vector3 free = new Vector3(Free(c, RigidbodyConstraints.FreezePositionX), Free(c, RigidbodyConstraints.FreezePositionY), Free(c, RigidbodyConstraints.FreezePositionZ));
            Vector3 v = Vector3.Scale(velocity + (useGravity ? Physics.gravity * dt : Vector3.zero), free) * Mathf.Clamp01(1f - drag * dt);
            Vector3 p = position, n = p + v * dt;
            velocity = v;
            if (n != p)
            {
                position = n;
            }
        }

        // Whether the position may move along axis 0, 1, 2 (x, y, z).
        internal bool Frees(int axis)
        {
            return (constraints & (RigidbodyConstraints)(2 << axis)) == 0;
        }

        private static float Free(RigidbodyConstraints c, RigidbodyConstraints axis)
        {
            return (c & axis) != 0 ? 0f : 1f;
        }
    }
}
