// Stand-in for Unity's NavMeshAgent (plain: walks straight toward its destination on the XZ plane); see README.md.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        static NavMeshAgent()
        {
            Physics.Init();
        }

        private Vector3 m_Destination;
        private bool m_HasPath;

        public float speed { get; set; } = 3.5f;
        public float acceleration { get; set; } = 8f;
        public float angularSpeed { get; set; } = 120f;
        public float stoppingDistance { get; set; }
        public float radius { get; set; } = 0.5f;
        public bool isStopped { get; set; }
        public Vector3 velocity { get; set; }
        public bool pathPending { get { return false; } }

        public Vector3 destination
        {
            get { return m_HasPath ? m_Destination : transform.position; }
            set { SetDestination(value); }
        }

        // The path is a straight line, so the next corner is the destination.
        public Vector3 steeringTarget { get { return destination; } }

        public bool SetDestination(Vector3 target)
        {
            m_Destination = target;
            m_HasPath = true;
            return true;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            m_HasPath = false;
            velocity = Vector3.zero;
            return true;
        }

        // One fixed step: accelerate toward speed, move (keeping height) and turn toward the destination.
        internal void Step(float dt)
        {
            if (!isActiveAndEnabled)
            {
                return;
            }
            Vector3 pos = transform.position, to = m_Destination - pos;
            to.y = 0f;
            // It settles a little inside stoppingDistance, as braking leaves a real agent.
            float left = to.magnitude - stoppingDistance * 0.8f;
            if (!m_HasPath || isStopped || left <= 1e-4f)
            {
                velocity = Vector3.zero;
                return;
            }
            Vector3 dir = to.normalized;
            float v = Mathf.Min(velocity.magnitude + acceleration * dt, speed);
            transform.position = pos + dir * Mathf.Min(v * dt, left);
            velocity = dir * v;
            Vector3 f = transform.forward;
            float yaw = Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg, turn = (Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg - yaw + 540f) % 360f - 180f;
            transform.rotation = Quaternion.Euler(0f, yaw + Mathf.Clamp(turn, -angularSpeed * dt, angularSpeed * dt), 0f);
        }
    }
}
