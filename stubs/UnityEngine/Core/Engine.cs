// Stand-in for Unity's player loop (UnityEngine.Engine is not Unity API: the host runs frames with it), Time and coroutines; see README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal class Invocation
        {
            internal MonoBehaviour m_Owner;
            internal string m_Method;
            internal double m_Due;
            internal float m_Rate;
        }

        internal static List<GameObject> s_All = new List<GameObject>();
        internal static List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static List<Invocation> s_Invokes = new List<Invocation>();
        internal static List<(Object, double)> s_DestroyQueue = new List<(Object, double)>();
        internal static double s_Time, s_FixedTime, s_Unscaled;
        internal static bool s_InFixed;
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();

        public static event Action FixedStep, BeforeUpdate, AfterFrame;

        // the simulated length of one frame in seconds (unscaled)
        public static float FrameTime { get; set; } = 0.02f;

        public static IEnumerable<GameObject> AllGameObjects => s_All.Where(g => !g.m_Destroyed).ToArray();

        public static void RunFrame()
        {
            Time.frameCount++;
            // Every frame lasts exactly FrameTime, where Unity measures the real time between
            // frames.
            Time.unscaledDeltaTime = FrameTime;
            s_Unscaled += FrameTime;
            s_Time += FrameTime * Time.timeScale;
            StartPhase();
            s_InFixed = true;
            // Every fixed step owed is run, with no cap; Unity limits this catch-up through
            // Time.maximumDeltaTime, which also bounds its deltaTime.
            while (Time.timeScale > 0f && s_FixedTime + Time.fixedDeltaTime <= s_Time + 1e-6)
            {
                s_FixedTime += Time.fixedDeltaTime;
                Send("FixedUpdate", true);
                FixedStep?.Invoke();
            }
            s_InFixed = false;
            BeforeUpdate?.Invoke();
            StartPhase();
            Send("Update", true);
            foreach (Coroutine c in s_Coroutines.ToArray())
                if (c.Ready())
                    c.Step();
            s_Coroutines.RemoveAll(c => c.m_Done);
            foreach (Invocation i in s_Invokes.ToArray())
            {
                if (!s_Invokes.Contains(i) || s_Time < i.m_Due)
                    continue;
                if (i.m_Owner.m_Destroyed || i.m_Rate <= 0f)
                    s_Invokes.Remove(i);
                else
                    i.m_Due += i.m_Rate;
                if (!i.m_Owner.m_Destroyed && !Call(i.m_Owner, i.m_Method))
                    Debug.LogError("Trying to Invoke method: " + i.m_Owner.GetType().Name + "." + i.m_Method + " couldn't be called.");
            }
            Send("LateUpdate", true);
            for (int n = 0; n < 100; n++)
            {
                var due = s_DestroyQueue.Where(d => d.Item2 <= s_Time + 1e-6).ToList();
                if (due.Count == 0)
                    break;
                s_DestroyQueue.RemoveAll(d => due.Contains(d));
                foreach (var d in due)
                    DestroyNow(d.Item1);
            }
            AfterFrame?.Invoke();
        }

        static void StartPhase()
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (mb.m_Live && !mb.m_Started && !mb.m_Destroyed)
                {
                    mb.m_Started = true;
                    Call(mb, "Start");
                }
        }

        static void Send(string message, bool started)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (mb.m_Live && !mb.m_Destroyed && (mb.m_Started || !started))
                    Call(mb, message);
        }

        public static void Broadcast(GameObject go, string message, params object[] args)
        {
            if (go == null || !go.activeInHierarchy)
                return;
            foreach (Component c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb && mb.m_Enabled && !mb.m_Destroyed)
                    Call(mb, message, args);
        }

        // Calls a message by name (private too); an exception is logged, not thrown. False when there is no such method.
        internal static bool Call(MonoBehaviour mb, string name, params object[] args)
        {
            MethodInfo m = Find(mb.GetType(), name, args.Length);
            if (m == null && args.Length > 0)
                m = Find(mb.GetType(), name, 0);
            if (m == null)
                return false;
            try
            {
                object r = m.Invoke(mb, m.GetParameters().Length == 0 ? null : args);
                if (r is IEnumerator e && mb.m_GameObject.activeInHierarchy)
                    mb.StartCoroutine(e);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException ?? ex);
            }
            catch (ArgumentException ex)
            {
                Debug.LogException(ex);
            }
            return true;
        }

        static MethodInfo Find(Type type, string name, int argc)
        {
            if (!s_Methods.TryGetValue((type, name, argc), out MethodInfo found))
            {
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Length == argc && !mi.IsGenericMethodDefinition);
                s_Methods[(type, name, argc)] = found;
            }
            return found;
        }

        internal static bool IsConcrete(Type t) => !t.IsAbstract && !t.IsInterface
            && (t.Assembly != typeof(Engine).Assembly || !t.Assembly.GetTypes().Any(s => s.BaseType == t));

        internal static void Refresh(GameObject go)
        {
            bool active = go.activeInHierarchy;
            foreach (Component c in go.m_Components.ToArray())
                if (c is Behaviour b && !b.m_Destroyed)
                    b.Refresh(active);
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                Refresh(child.m_GameObject);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null)
                return;
            if (obj is GameObject go)
            {
                List<GameObject> all = new List<GameObject>();
                Collect(go, all);
                foreach (GameObject g in all)
                    foreach (Component c in g.m_Components.ToArray())
                        Disable(c);
                foreach (GameObject g in all)
                    foreach (Component c in g.m_Components.ToArray())
                        Kill(c);
                go.transform.m_Parent?.m_Children.Remove(go.transform);
                go.transform.m_Parent = null;
                foreach (GameObject g in all)
                    g.m_Destroyed = true;
                s_All.RemoveAll(g => g.m_Destroyed);
            }
            else if (obj is Transform)
                Debug.LogError("Can't destroy Transform component of '" + obj.name + "'.");
            else if (obj is Component c)
            {
                Disable(c);
                Kill(c);
                c.m_GameObject.m_Components.Remove(c);
            }
            else
                obj.m_Destroyed = true;
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
        }

        static void Collect(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform t in go.m_Transform.m_Children)
                Collect(t.m_GameObject, all);
        }

        static void Disable(Component c)
        {
            if (c is MonoBehaviour mb && mb.m_Live && !mb.m_Destroyed)
            {
                mb.m_Live = false;
                Call(mb, "OnDisable");
            }
        }

        static void Kill(Component c)
        {
            if (c.m_Destroyed)
                return;
            if (c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                mb.CancelInvoke();
                if (mb.m_Awake)
                    Call(mb, "OnDestroy");
            }
            c.m_Destroyed = true;
        }

        public static void Reset()
        {
            // what Unity keeps across scene loads stays, as it does for the whole run of a game
            foreach (GameObject g in s_All.Where(g => g.scene != SceneManagement.SceneManager.dontDestroyOnLoadScene))
            {
                // Objects are only marked destroyed, so no OnDisable or OnDestroy runs, whereas
                // Unity sends both to the objects it unloads with a scene.
                g.m_Destroyed = true;
                foreach (Component c in g.m_Components)
                    c.m_Destroyed = true;
            }
            s_All.RemoveAll(g => g.m_Destroyed);
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            s_Coroutines.RemoveAll(c => c.m_Owner.m_Destroyed);
            s_Invokes.RemoveAll(i => i.m_Owner.m_Destroyed);
            s_DestroyQueue.Clear();
            s_Time = s_FixedTime = s_Unscaled = 0;
            Time.frameCount = 0;
            Time.timeScale = 1f;
            Time.fixedDeltaTime = 0.02f;
            Time.unscaledDeltaTime = 0f;
            // A fixed seed gives the same random sequence on every run, whereas Unity seeds Random
            // differently at each start.
            Random.InitState(0);
        }
    }

    public static class Time
    {
        public static float time => (float)(Engine.s_InFixed ? Engine.s_FixedTime : Engine.s_Time);
        public static float deltaTime => Engine.s_InFixed ? fixedDeltaTime : unscaledDeltaTime * timeScale;
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    /// <summary>
    /// A plain YieldInstruction here; in Unity it derives from CustomYieldInstruction.
    /// </summary>
    public class WaitForSecondsRealtime : YieldInstruction
    {
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal bool m_Done;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        int m_Frame;
        double m_Until, m_RealUntil;
        Coroutine m_WaitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Stack.Push(routine);
        }

        internal bool Ready()
        {
            m_Done |= m_Owner.m_Destroyed;
            return !m_Done && m_Frame != Time.frameCount && Engine.s_Time >= m_Until && Engine.s_Unscaled >= m_RealUntil && (m_WaitFor == null || m_WaitFor.m_Done);
        }

        // Runs the routine up to its next yield.
        internal void Step()
        {
            m_Frame = Time.frameCount;
            m_Until = m_RealUntil = 0;
            m_WaitFor = null;
            while (!m_Done)
            {
                IEnumerator e = m_Stack.Peek();
                bool more;
                try
                {
                    more = e.MoveNext();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    m_Done = true;
                    break;
                }
                if (!more)
                {
                    m_Stack.Pop();
                    m_Done = m_Stack.Count == 0;
                    continue;
                }
                object y = e.Current;
                if (y is IEnumerator nested)
                {
                    m_Stack.Push(nested);
                    continue;
                }
                if (y is WaitForSeconds w)
                    m_Until = Engine.s_Time + w.m_Seconds;
                else if (y is WaitForSecondsRealtime r)
                    m_RealUntil = Engine.s_Unscaled + r.waitTime;
                else if (y is Coroutine c)
                    m_WaitFor = c;
                return;
            }
            // a routine waiting for this one goes on at once
            foreach (Coroutine w in Engine.s_Coroutines.ToArray())
                if (w.m_WaitFor == this && !w.m_Done && !w.m_Owner.m_Destroyed)
                    w.Step();
        }
    }
}
