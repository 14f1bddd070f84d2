// Stand-in for Unity's Animator (plain: holds parameters; clips are host-attached animation events on a parameter); see README.md.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
    }

    public struct AnimatorClipInfo
    {
        public float weight { get; internal set; }
    }

    public class AnimationEvent
    {
        public string functionName { get; set; }
        public float time { get; set; }
        public AnimatorClipInfo animatorClipInfo { get; internal set; }
    }

    public class Animator : Behaviour
    {
        static Animator()
        {
            Engine.BeforeUpdate += Tick;
        }

        // Serializable so that a clone (Instantiate) gets its own copies.
        [Serializable]
        private class Param
        {
            public string name;
            public AnimatorControllerParameterType type;
            public float value, clock;
        }

        [Serializable]
        private class Clip
        {
            public string parameter, function;
            public float time;
        }

        private List<Param> m_Params = new List<Param>();
        private List<Clip> m_Events = new List<Clip>();

        public AnimatorControllerParameter[] parameters
        {
            // Lists only the parameters set so far; Unity lists every parameter of the controller.
            get { return m_Params.Select(p => new AnimatorControllerParameter { name = p.name, type = p.type }).ToArray(); }
        }

        private Param Find(string name)
        {
            return m_Params.FirstOrDefault(p => p.name == name);
        }

        private Param Get(string name, AnimatorControllerParameterType type)
        {
            // Setting an unknown name adds it with that type, where Unity only logs a warning that
            // the parameter does not exist.
            Param p = Find(name);
            if (p == null)
            {
                m_Params.Add(p = new Param { name = name, type = type });
            }
            return p;
        }

        public void SetFloat(string name, float value) { Get(name, AnimatorControllerParameterType.Float).value = value; }
        public void SetBool(string name, bool value) { Get(name, AnimatorControllerParameterType.Bool).value = value ? 1f : 0f; }
        public void SetInteger(string name, int value) { Get(name, AnimatorControllerParameterType.Int).value = value; }
        public void SetTrigger(string name) { Get(name, AnimatorControllerParameterType.Trigger).value = 1f; }
        public float GetFloat(string name) { Param p = Find(name); return p != null ? p.value : 0f; }
        public bool GetBool(string name) { return GetFloat(name) != 0f; }
        public int GetInteger(string name) { return (int)GetFloat(name); }

        // Host side: attach an animation event 'time' seconds into the clip that 'parameter' plays.
        public void AddEvent(string parameter, string function, float time)
        {
            m_Events.Add(new Clip { parameter = parameter, function = function, time = time });
        }

        private static void Tick()
        {
            foreach (Animator a in Engine.AllGameObjects.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Animator>()).ToList())
            {
                if (a.isActiveAndEnabled)
                {
                    a.Advance(Time.deltaTime);
                }
            }
        }

        // A trigger plays its clip once and is consumed; a non-zero float, bool or int loops its clip.
        private void Advance(float dt)
        {
            foreach (Param p in m_Params.ToList())
            {
                if (p.value == 0f)
                {
                    p.clock = 0f;
                    continue;
                }
                List<Clip> clips = m_Events.Where(e => e.parameter == p.name).OrderBy(e => e.time).ToList();
                float length = clips.Count > 0 ? clips[clips.Count - 1].time : 0f, t0 = p.clock, t1 = t0 + dt;
                if (p.type == AnimatorControllerParameterType.Trigger)
                {
                    p.clock = t1;
                    if (t1 > length)
                    {
                        p.value = 0f;
                        p.clock = 0f;
                    }
                    Fire(clips.Where(e => e.time >= t0 && e.time < t1));
                    continue;
                }
                length = length > 0f ? length : 1f;
                var due = new List<Clip>();
                while (true)
                {
                    due.AddRange(clips.Where(e => (e.time > 0f ? e.time : length) > t0 && (e.time > 0f ? e.time : length) <= Mathf.Min(t1, length)));
                    if (t1 < length)
                    {
                        break;
                    }
                    t0 = 0f;
                    t1 -= length;
                }
                p.clock = t1;
                Fire(due);
            }
        }

        private void Fire(IEnumerable<Clip> clips)
        {
            foreach (Clip e in clips.ToList())
            {
                // The weight is always 1 here; Unity gives the clip's blend weight at the moment
                // the event fires.
                var info = new AnimatorClipInfo { weight = 1f };
                Engine.Broadcast(gameObject, e.function, new AnimationEvent { functionName = e.function, time = e.time, animatorClipInfo = info });
            }
        }
    }
}
