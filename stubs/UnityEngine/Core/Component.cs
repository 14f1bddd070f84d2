// Stand-in for Unity's Component, Behaviour and MonoBehaviour (messages, coroutines, Invoke); see README.md.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public Component() { m_GameObject = GameObject.s_Adding; }

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject.m_Transform;
        public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }
        public bool CompareTag(string tag) => m_GameObject.tag == tag;

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>(false);
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true, m_Awake, m_Started, m_Live;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                    return;
                m_Enabled = value;
                if (m_GameObject != null && !m_Destroyed)
                    Refresh(m_GameObject.activeInHierarchy);
            }
        }

        public bool isActiveAndEnabled => m_Enabled && m_GameObject.activeInHierarchy;

        // Brings the lifecycle in line with activation: Awake, OnEnable, OnDisable.
        internal virtual void Refresh(bool active)
        {
            m_Awake |= active;
            m_Live = active && m_Enabled;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal override void Refresh(bool active)
        {
            if (active && !m_Awake)
            {
                m_Awake = true;
                Engine.Call(this, "Awake");
                if (m_Destroyed)
                    return;
            }
            bool live = active && m_Enabled && m_Awake;
            if (live != m_Live)
            {
                m_Live = live;
                Engine.Call(this, live ? "OnEnable" : "OnDisable");
            }
            if (!active)
                StopAllCoroutines();
        }

        public static void print(object message) { Debug.Log(message); }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!m_GameObject.activeInHierarchy)
            {
                Debug.LogError("StartCoroutine on '" + name + "': the object is inactive, the coroutine does not run.");
                return null;
            }
            Coroutine c = new Coroutine(this, routine);
            Engine.s_Coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in Engine.s_Coroutines)
                if (c.m_Owner == this)
                    c.m_Done = true;
        }

        public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, 0f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Engine.s_Invokes.Add(new Engine.Invocation { m_Owner = this, m_Method = methodName, m_Due = Engine.s_Time + time, m_Rate = repeatRate });
        }

        public void CancelInvoke() { Engine.s_Invokes.RemoveAll(i => i.m_Owner == this); }
        public void CancelInvoke(string methodName) { Engine.s_Invokes.RemoveAll(i => i.m_Owner == this && i.m_Method == methodName); }
        public bool IsInvoking(string methodName) => Engine.s_Invokes.Exists(i => i.m_Owner == this && i.m_Method == methodName);
    }
}
