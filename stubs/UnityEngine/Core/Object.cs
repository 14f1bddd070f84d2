// Stand-in for Unity's Object (destroyed objects equal null; Instantiate clones hierarchies); see README.md.
#pragma warning disable SYSLIB0050 // Unity's serialisation rules follow [Serializable] and [NonSerialized]
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_Destroyed;
        internal string m_Name = "";

        public string name
        {
            get { return this is Component c && c.m_GameObject != null ? c.m_GameObject.m_Name : m_Name; }
            set
            {
                if (this is Component c && c.m_GameObject != null)
                    c.m_GameObject.m_Name = value;
                else
                    m_Name = value;
            }
        }

        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b) => IsNull(a) && IsNull(b) || ReferenceEquals(a, b) && !IsNull(a);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && m_Destroyed;
        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object obj, float t)
        {
            if (!IsNull(obj))
                Engine.s_DestroyQueue.Add((obj, Engine.s_Time + Math.Max(0f, t)));
        }
        public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // The root of the target's hierarchy is moved even when the target is a child, unlike
            // Unity, which only accepts root objects and warns otherwise.
            if (go)
                go.transform.root.gameObject.SetScene(SceneManager.dontDestroyOnLoadScene);
        }

        /// <summary>
        /// Only components are searched, so asking for GameObject always gives null here, unlike
        /// Unity, which returns an active GameObject.
        /// </summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in Engine.s_All)
                if (!go.m_Destroyed && go.activeInHierarchy)
                    foreach (Component c in go.m_Components)
                        if (c is T t)
                            return t;
            return null;
        }

        /// <summary>
        /// As in FindObjectOfType, only components are collected, so GameObject as T gives an empty
        /// array here, unlike Unity.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> r = new List<T>();
            foreach (GameObject go in Engine.s_All)
                if (!go.m_Destroyed && go.activeInHierarchy)
                    foreach (Component c in go.m_Components)
                        if (c is T t)
                            r.Add(t);
            return r.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, false, null);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object => Clone(original, parent, instantiateInWorldSpace, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clone(original, null, false, (position, rotation));

        static T Clone<T>(T original, Transform parent, bool worldStays, (Vector3, Quaternion)? place) where T : Object
        {
            if (IsNull(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                Object copy = (Object)original.MemberwiseClone();
                copy.m_Name = original.m_Name + "(Clone)";
                CopyFields(copy, copy.GetType(), typeof(Object), new Dictionary<Object, Object>(), 0);
                return (T)copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<GameObject> made = new List<GameObject>();
            GameObject root = CloneTree(src, map, made);
            root.m_Name = src.m_Name + "(Clone)";
            foreach (GameObject go in made)
                foreach (Component c in go.m_Components)
                    CopyFields(c, c.GetType(), c is MonoBehaviour ? typeof(MonoBehaviour) : c is Behaviour ? typeof(Behaviour) : c is Transform ? typeof(Transform) : typeof(Component), map, 0);
            Transform t = root.transform;
            if (parent != null)
                t.SetParent(parent, worldStays, false);
            if (place.HasValue)
            {
                t.position = place.Value.Item1;
                t.rotation = place.Value.Item2;
            }
            Engine.Refresh(root);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<GameObject> made)
        {
            // MemberwiseClone copies every field without running a constructor, so private and
            // [NonSerialized] state reaches the clone here, unlike Unity, which copies only
            // serialized fields into the new object.
            GameObject go = (GameObject)src.MemberwiseClone();
            map[src] = go;
            made.Add(go);
            go.m_Scene = SceneManager.sceneForNewObjects;
            go.m_Components = new List<Component>();
            foreach (Component c in src.m_Components)
            {
                Component cc = (Component)c.MemberwiseClone();
                cc.m_GameObject = go;
                if (cc is Behaviour b)
                    b.m_Awake = b.m_Started = b.m_Live = false;
                map[c] = cc;
                go.m_Components.Add(cc);
                if (cc is MonoBehaviour mb)
                    Engine.s_Behaviours.Add(mb);
            }
            go.m_Transform = (Transform)map[src.m_Transform];
            go.m_Transform.m_Parent = null;
            go.m_Transform.m_Children = new List<Transform>();
            Engine.s_All.Add(go);
            foreach (Transform child in src.m_Transform.m_Children)
            {
                Transform ct = CloneTree(child.gameObject, map, made).m_Transform;
                ct.m_Parent = go.m_Transform;
                go.m_Transform.m_Children.Add(ct);
            }
            return go;
        }

        // Gives a clone its own lists, arrays and serializable objects, with references into the cloned hierarchy remapped.
        static void CopyFields(object o, Type type, Type stop, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = type; t != null && t != stop && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum && f.FieldType != typeof(string))
                    {
                        object v = f.GetValue(o);
                        object nv = CopyValue(v, map, depth);
                        if (!ReferenceEquals(v, nv))
                            f.SetValue(o, nv);
                    }
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null || depth > 6)
                return v;
            if (v is Object uo)
                return map.TryGetValue(uo, out Object m) ? m : v;
            Type t = v.GetType();
            if (v is Array a)
            {
                Array na = (Array)a.Clone();
                for (int i = 0; i < na.Length; i++)
                    na.SetValue(CopyValue(na.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList nl = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v)
                    nl.Add(CopyValue(e, map, depth + 1));
                return nl;
            }
            if (t.IsSerializable && !t.IsPrimitive && !t.IsEnum && t.Assembly != typeof(object).Assembly && !(v is Delegate))
            {
                object c = CloneMethod.Invoke(v, null);
                CopyFields(c, t, typeof(object), map, depth + 1);
                return c;
            }
            return v;
        }

        static readonly MethodInfo CloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        // Unity's loader defaults for serialised fields left null: empty arrays/lists, "", new [Serializable] objects.
        internal static void ApplyDefaults(object o, Type stop, int depth)
        {
            for (Type t = o.GetType(); t != null && t != stop && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null || f.GetValue(o) != null)
                        continue;
                    Type ft = f.FieldType;
                    object v = null;
                    if (ft == typeof(string))
                        v = "";
                    else if (ft.IsArray)
                        v = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
                        v = Activator.CreateInstance(ft);
                    else if (ft.IsClass && !ft.IsAbstract && ft.IsSerializable && depth < 7 && !typeof(Object).IsAssignableFrom(ft)
                        && !typeof(Delegate).IsAssignableFrom(ft) && ft.Assembly != typeof(object).Assembly && ft.GetConstructor(Type.EmptyTypes) != null)
                    {
                        v = Activator.CreateInstance(ft);
                        ApplyDefaults(v, typeof(object), depth + 1);
                    }
                    if (v != null)
                        f.SetValue(o, v);
                }
        }
    }
}
