// Stand-in for Unity's GameObject (components, activation, lookup by name); see README.md.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [ThreadStatic] internal static GameObject s_Adding;

        internal List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal Scene m_Scene;
        bool m_ActiveSelf = true;

        public GameObject(string name, params Type[] components)
        {
            m_Name = name;
            m_Scene = SceneManager.sceneForNewObjects;
            Engine.s_All.Add(this);
            AddComponent(typeof(Transform));
            foreach (Type t in components)
                AddComponent(t);
        }

        public Transform transform => m_Transform;
        public Scene scene => m_Scene;
        /// <summary>
        /// Any string is stored as a tag in this stub, unlike Unity, which rejects a tag that is
        /// not defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is stored as a layer here, while Unity keeps a layer within 0 to 31 and refuses
        /// values outside that range.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && !m_Destroyed && (m_Transform.m_Parent == null || m_Transform.m_Parent.m_GameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
                return;
            m_ActiveSelf = value;
            Engine.Refresh(this);
        }

        public bool CompareTag(string tag) => this.tag == tag;

        internal void SetScene(Scene s)
        {
            m_Scene = s;
            foreach (Transform c in m_Transform.m_Children)
                c.m_GameObject.SetScene(s);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type) && m_Transform != null)
                return type.IsInstanceOfType(m_Transform) ? m_Transform : ReplaceTransform(type);
            GameObject prev = s_Adding;
            s_Adding = this;
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(type, true);
            }
            finally
            {
                s_Adding = prev;
            }
            c.m_GameObject = this;
            if (c is Transform t)
                m_Transform = t;
            ApplyDefaults(c, c is MonoBehaviour ? typeof(MonoBehaviour) : typeof(Component), 0);
            m_Components.Add(c);
            if (c is MonoBehaviour mb)
                Engine.s_Behaviours.Add(mb);
            foreach (RequireComponent rc in type.GetCustomAttributes<RequireComponent>(true))
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null && Engine.IsConcrete(req))
                        AddComponent(req);
            if (c is Behaviour b)
                b.Refresh(activeInHierarchy);
            return c;
        }

        // A UI object's RectTransform takes the place of its Transform, keeping its place in the hierarchy.
        Component ReplaceTransform(Type type)
        {
            Transform old = m_Transform;
            m_Components.Remove(old);
            m_Transform = null;
            Transform t = (Transform)AddComponent(type);
            m_Components.Remove(t);
            m_Components.Insert(0, t);
            t.m_LocalPosition = old.m_LocalPosition;
            t.m_LocalRotation = old.m_LocalRotation;
            t.m_LocalScale = old.m_LocalScale;
            t.m_Children = old.m_Children;
            foreach (Transform c in t.m_Children)
                c.m_Parent = t;
            t.m_Parent = old.m_Parent;
            if (t.m_Parent != null)
                t.m_Parent.m_Children[t.m_Parent.m_Children.IndexOf(old)] = t;
            old.m_Destroyed = true;
            return t;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
                if (c is T t)
                    return t;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c))
                    return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> r = new List<T>();
            Collect(r, false, false);
            return r.ToArray();
        }

        void Collect<T>(List<T> r, bool children, bool includeInactive)
        {
            if (!includeInactive && children && !activeInHierarchy)
                return;
            foreach (Component c in m_Components)
                if (c is T t)
                    r.Add(t);
            if (children)
                foreach (Transform ch in m_Transform.m_Children)
                    ch.m_GameObject.Collect(r, true, includeInactive);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> r = new List<T>();
            Collect(r, true, includeInactive);
            return r.ToArray();
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            T[] all = GetComponentsInParent<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            List<T> r = new List<T>();
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
                if (includeInactive || t.m_GameObject.activeInHierarchy)
                    t.m_GameObject.Collect(r, false, true);
            return r.ToArray();
        }

        public static GameObject Find(string name)
        {
            string first = name.TrimStart('/'), rest = null;
            int slash = first.IndexOf('/');
            if (slash >= 0)
            {
                rest = first.Substring(slash + 1);
                first = first.Substring(0, slash);
            }
            foreach (GameObject go in Engine.s_All)
                if (!go.m_Destroyed && go.m_Name == first && (slash < 0 || go.m_Transform.m_Parent == null) && go.activeInHierarchy)
                {
                    GameObject r = rest == null ? go : go.m_Transform.Find(rest)?.gameObject;
                    if (r != null && r.activeInHierarchy)
                        return r;
                }
            return null;
        }
    }
}
