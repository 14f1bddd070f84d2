// Stand-in for Unity's Renderer family and Material (plain: they hold what is set on them; nothing drawn); see README.md.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        internal Renderer m_Owner;

        // Stand-in extra: a material with no properties set (Unity makes them from a shader).
        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            m_Floats = new Dictionary<string, float>(source.m_Floats);
            m_Colors = new Dictionary<string, Color>(source.m_Colors);
        }

        public float GetFloat(string name) { float v; return m_Floats.TryGetValue(name, out v) ? v : 0f; }
        public void SetFloat(string name, float value) { m_Floats[name] = value; }
        public Color GetColor(string name) { Color v; return m_Colors.TryGetValue(name, out v) ? v : default(Color); }
        public void SetColor(string name, Color value) { m_Colors[name] = value; }

        // Blends every float and colour that either material holds.
        public void Lerp(Material start, Material end, float t)
        {
            HashSet<string> keys = new HashSet<string>(start.m_Floats.Keys);
            keys.UnionWith(end.m_Floats.Keys);
            foreach (string k in keys)
            {
                SetFloat(k, Mathf.Lerp(start.GetFloat(k), end.GetFloat(k), t));
            }
            keys = new HashSet<string>(start.m_Colors.Keys);
            keys.UnionWith(end.m_Colors.Keys);
            foreach (string k in keys)
            {
                SetColor(k, Color.Lerp(start.GetColor(k), end.GetColor(k), t));
            }
        }
    }

    public class Renderer : Component
    {
        private Material m_Shared;

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            // With no material set, this stub makes one named Default-Material on first read;
            // Unity instead returns null for a renderer that has no material.
            get { return m_Shared ?? (m_Shared = new Material { name = "Default-Material" }); }
            set { m_Shared = value; }
        }

        // Like Unity: the first read gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (sharedMaterial.m_Owner != this)
                {
                    m_Shared = new Material(m_Shared) { name = m_Shared.name + " (Instance)", m_Owner = this };
                }
                return m_Shared;
            }
            set { m_Shared = value; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = new Vector3[0];

        public int positionCount
        {
            get { return m_Positions.Length; }
            set { Array.Resize(ref m_Positions, Mathf.Max(0, value)); }
        }

        public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
        public Vector3 GetPosition(int index) { return m_Positions[index]; }
    }
}
