// Stand-in for the FMOD Studio API and its Unity integration (plain: events log when started and play until stopped); see README.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace FMOD
{
    public enum RESULT
    {
        OK = 0,
        ERR_INVALID_HANDLE = 30
    }

    public struct VECTOR
    {
        public float x;
        public float y;
        public float z;
    }

    public struct ATTRIBUTES_3D
    {
        public VECTOR position;
        public VECTOR forward;
        public VECTOR up;
    }
}

namespace FMOD.Studio
{
    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE
    }

    public enum PLAYBACK_STATE
    {
        PLAYING,
        SUSTAINING,
        STOPPED,
        STARTING,
        STOPPING
    }

    // A class here (a handle struct in FMOD), as the game compares it with null.
    public class EventInstance
    {
        private bool m_Released;
        private PLAYBACK_STATE m_State = PLAYBACK_STATE.STOPPED;
        private float m_Volume = 1f;
        private ATTRIBUTES_3D m_Attributes;

        internal EventInstance(string path)
        {
            Path = path;
        }

        // Stand-in extra: the event path it was made from.
        public string Path { get; private set; }

        public bool isValid() { return !m_Released; }

        private RESULT Do(Action action)
        {
            if (m_Released)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            action();
            return RESULT.OK;
        }

        public RESULT start()
        {
            return Do(() =>
            {
                m_State = PLAYBACK_STATE.PLAYING;
                UnityEngine.Debug.Log("Sound: " + Path + " volume " + m_Volume.ToString(CultureInfo.InvariantCulture));
            });
        }

        /// <summary>
        /// Goes straight to STOPPED whatever the mode, whereas FMOD passes through STOPPING while a
        /// fade-out runs.
        /// </summary>
        public RESULT stop(STOP_MODE mode) { return Do(() => m_State = PLAYBACK_STATE.STOPPED); }
        /// <summary>
        /// Invalidates the handle at once, so later calls return ERR_INVALID_HANDLE; in FMOD a
        /// released instance plays on and stays valid until it stops.
        /// </summary>
        public RESULT release() { RESULT r = Do(() => { }); m_Released = true; return r; }
        public RESULT setVolume(float volume) { return Do(() => m_Volume = volume); }
        public RESULT set3DAttributes(ATTRIBUTES_3D attributes) { return Do(() => m_Attributes = attributes); }

        public RESULT getVolume(out float volume)
        {
            volume = m_Released ? 0f : m_Volume;
            return Do(() => { });
        }

        public RESULT get3DAttributes(out ATTRIBUTES_3D attributes)
        {
            attributes = m_Attributes;
            return Do(() => { });
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            state = m_Released ? PLAYBACK_STATE.STOPPED : m_State;
            return Do(() => { });
        }
    }
}

namespace FMODUnity
{
    using FMOD;
    using FMOD.Studio;

    public class EventNotFoundException : Exception
    {
        public string Path;

        public EventNotFoundException(string path) : base("FMOD Studio event not found '" + path + "'")
        {
            Path = path;
        }
    }

    public static class RuntimeUtils
    {
        public static VECTOR ToFMODVector(this Vector3 v)
        {
            return new VECTOR { x = v.x, y = v.y, z = v.z };
        }

        public static ATTRIBUTES_3D To3DAttributes(this Vector3 pos)
        {
            return new ATTRIBUTES_3D { position = pos.ToFMODVector(), forward = Vector3.forward.ToFMODVector(), up = Vector3.up.ToFMODVector() };
        }
    }

    public static class RuntimeManager
    {
        private static readonly List<KeyValuePair<EventInstance, Transform>> s_Attached = new List<KeyValuePair<EventInstance, Transform>>();

        // Attached events follow their transform each frame until released or the transform is destroyed.
        static RuntimeManager()
        {
            UnityEngine.Engine.BeforeUpdate += () =>
            {
                s_Attached.RemoveAll(a => !a.Key.isValid() || a.Value == null);
                foreach (KeyValuePair<EventInstance, Transform> a in s_Attached)
                {
                    Follow(a.Key, a.Value);
                }
            };
        }

        public static EventInstance CreateInstance(string path)
        {
            // Any path starting with event:/ is accepted, whereas FMOD looks the event up in the
            // loaded banks and throws only if it is absent.
            if (path == null || !path.StartsWith("event:/", StringComparison.Ordinal))
            {
                throw new EventNotFoundException(path);
            }
            return new EventInstance(path);
        }

        /// <summary>
        /// rigidBody is ignored, so no velocity is set; FMOD takes the velocity from it.
        /// </summary>
        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform, Rigidbody rigidBody)
        {
            s_Attached.RemoveAll(a => a.Key == instance);
            s_Attached.Add(new KeyValuePair<EventInstance, Transform>(instance, transform));
            Follow(instance, transform);
        }

        private static void Follow(EventInstance instance, Transform t)
        {
            ATTRIBUTES_3D a = t.position.To3DAttributes();
            a.forward = t.forward.ToFMODVector();
            a.up = t.up.ToFMODVector();
            instance.set3DAttributes(a);
        }
    }
}
