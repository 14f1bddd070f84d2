// Stand-in for Unity's Transform (hierarchy and local/world position, rotation and scale); see README.md.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 m_LocalPosition, m_LocalScale = Vector3.one;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Transform m_Parent;
        internal List<Transform> m_Children = new List<Transform>();

        protected Transform() { }

        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value.normalized; } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }

        public Vector3 position
        {
            get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
            set { m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { m_LocalRotation = (m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value).normalized; }
        }

        /// <summary>
        /// The parent's scale is multiplied in component by component, ignoring rotation, so under
        /// a rotated, non-uniformly scaled parent this differs from Unity, which derives lossyScale
        /// from the whole world matrix.
        /// </summary>
        public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
            return m_Parent == null ? local : m_Parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(m_LocalRotation) * ((m_Parent == null ? p : m_Parent.InverseTransformPoint(p)) - m_LocalPosition);
            return Vector3.Scale(local, Inv(m_LocalScale));
        }

        static Vector3 Inv(Vector3 s) => new Vector3(s.x == 0f ? 0f : 1f / s.x, s.y == 0f ? 0f : 1f / s.y, s.z == 0f ? 0f : 1f / s.z);

        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public void Translate(Vector3 translation, Space relativeTo) { position += relativeTo == Space.Self ? TransformDirection(translation) : translation; }
        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }

        public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
        public void Rotate(Vector3 eulers, Space relativeTo) { Apply(Quaternion.Euler(eulers), relativeTo); }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z), Space.Self); }

        void Apply(Quaternion q, Space relativeTo)
        {
            if (relativeTo == Space.Self)
                localRotation = m_LocalRotation * q;
            else
                rotation = q * rotation;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 d = worldPosition - position;
            if (d != Vector3.zero)
                rotation = Quaternion.LookRotation(d, worldUp);
        }

        public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
        public Transform root => m_Parent == null ? this : m_Parent.root;
        public int childCount => m_Children.Count;
        public Transform GetChild(int index) => m_Children[index];
        public bool IsChildOf(Transform parent) => this == parent || m_Parent != null && m_Parent.IsChildOf(parent);

        public void SetParent(Transform parent) { SetParent(parent, true, true); }
        public void SetParent(Transform parent, bool worldPositionStays) { SetParent(parent, worldPositionStays, true); }

        internal void SetParent(Transform parent, bool worldPositionStays, bool refresh)
        {
            if (parent == m_Parent || parent != null && parent.IsChildOf(this))
                return;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            m_Parent?.m_Children.Remove(this);
            m_Parent = parent;
            if (parent != null)
            {
                parent.m_Children.Add(this);
                m_GameObject.SetScene(parent.m_GameObject.m_Scene);
            }
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                m_LocalScale = parent == null ? scale : Vector3.Scale(scale, Inv(parent.lossyScale));
            }
            if (refresh)
                Engine.Refresh(m_GameObject);
        }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                t = t.m_Children.Find(c => !c.m_Destroyed && c.name == part);
                if (t == null)
                    return null;
            }
            return t;
        }

        /// <summary>
        /// The children are copied when enumeration starts, so children added or removed meanwhile
        /// don't change the loop, unlike Unity's enumerator, which reads children by index as it
        /// goes.
        /// </summary>
        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();
    }
}
