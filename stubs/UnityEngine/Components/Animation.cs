// Stand-in for Unity's Animation/Animator: clips play for their length on the stand-in's Time (isPlaying, time), nothing moves;
// a clip's animation events call their function on the object (SendMessage) as the clip's time passes them. An Animator's
// trigger enters its controller's state of that name: the controller's clip of that name plays and sends its events the same way.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Loop = 2, PingPong = 4, Default = 0, ClampForever = 8 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public class AnimationClip : Object
    {
        public float length { get; set; }
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }
        internal readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();
        public void AddEvent(AnimationEvent e) { m_Events.Add(e); m_Events.Sort((a, b) => a.time.CompareTo(b.time)); }
    }

    public class AnimationEvent
    {
        public string functionName { get; set; }
        public string stringParameter { get; set; }
        public float time { get; set; }
    }

    [System.Serializable]
    public class AnimationState
    {
        float m_Time, m_Since;
        bool m_Enabled;
        internal AnimationClip clip;
        internal string name;
        public float speed { get; set; } = 1;
        public float length { get { return clip != null ? clip.length : 0; } }

        bool Holds { get { var w = clip != null ? clip.wrapMode : WrapMode.Default; return w == WrapMode.Loop || w == WrapMode.PingPong || w == WrapMode.ClampForever; } }

        // Brings time up to the stand-in's clock; a clip that runs off its end (and doesn't loop) stops and rewinds.
        void Sync()
        {
            float now = Time.time;
            if (!m_Enabled || now < m_Since) return;
            m_Time += (now - m_Since) * speed;
            m_Since = now;
            if (!Holds && (speed > 0 ? m_Time >= length : speed < 0 && m_Time <= 0)) { m_Enabled = false; m_Time = 0; }
        }

        public float time { get { Sync(); return m_Time; } set { Sync(); m_Time = value; } }
        public float normalizedTime { get { return length > 0 ? time / length : 0; } set { time = value * length; } }
        internal bool enabled
        {
            get { Sync(); return m_Enabled; }
            set { Sync(); m_Enabled = value; m_Since = Time.time; }
        }
        internal int m_nFired;
        internal bool m_bWasOn;
        internal void Fire(GameObject go)
        {
            if (clip == null || !m_bWasOn) return;
            bool bOn = enabled;
            float t = bOn ? time : float.MaxValue;
            m_bWasOn = bOn;
            while (m_nFired < clip.m_Events.Count && clip.m_Events[m_nFired].time <= t)
            {
                AnimationEvent e = clip.m_Events[m_nFired++];
                go.SendMessage(e.functionName, string.IsNullOrEmpty(e.stringParameter) ? null : e.stringParameter, SendMessageOptions.DontRequireReceiver);
            }
        }
        internal void Start(float delay) { Sync(); m_Enabled = true; m_Since = Time.time + delay; m_nFired = 0; m_bWasOn = true; }
        internal float Remaining { get { return !enabled || Holds || speed == 0 ? 0 : (speed > 0 ? length - m_Time : m_Time) / System.Math.Abs(speed); } }
    }

    public class Animation : Behaviour, IEnumerable
    {
        List<AnimationState> m_States = new List<AnimationState>();
        AnimationClip m_Clip;

        public AnimationClip clip { get { return m_Clip; } set { m_Clip = value; if (value != null && this[value.name] == null) AddClip(value, value.name); } }

        public AnimationState this[string name]
        {
            get { foreach (var s in m_States) if (s.name == name) return s; return null; }
        }

        public IEnumerator GetEnumerator() { return m_States.GetEnumerator(); }

        public void AddClip(AnimationClip c, string name)
        {
            var s = this[name];
            if (s == null) m_States.Add(s = new AnimationState { name = name });
            s.clip = c;
        }
        public void RemoveClip(AnimationClip c) { m_States.RemoveAll(s => s.clip == c); }
        public AnimationClip GetClip(string name) { var s = this[name]; return s != null ? s.clip : null; }

        public bool isPlaying { get { foreach (var s in m_States) if (s.enabled) return true; return false; } }
        public bool IsPlaying(string name) { var s = this[name]; return s != null && s.enabled; }

        public bool Play() { return m_Clip != null && Play(m_Clip.name); }
        public bool Play(string name, PlayMode mode = PlayMode.StopSameLayer)
        {
            var s = this[name];
            if (s == null) return false;
            foreach (var o in m_States) if (o != s) o.enabled = false;
            if (!s.enabled) s.Start(0);
            return true;
        }
        public void Blend(string name, float weight = 1, float fade = 0.3f)
        {
            var s = this[name];
            if (s != null && !s.enabled) s.Start(0);
        }
        public AnimationState PlayQueued(string name)
        {
            var s = this[name];
            if (s == null) return null;
            float wait = 0;
            foreach (var o in m_States) if (o != s) wait = Mathf.Max(wait, o.Remaining);
            s.time = 0;
            s.Start(wait);
            return s;
        }
        public void Stop() { foreach (var s in m_States) { s.enabled = false; s.time = 0; } }
        public void Stop(string name) { var s = this[name]; if (s != null) { s.enabled = false; s.time = 0; } }
        public void Rewind() { foreach (var s in m_States) s.time = 0; }
        public void Rewind(string name) { var s = this[name]; if (s != null) s.time = 0; }
        public void Sample() { }

        // the events that the clips' time passed this frame (all that are left when a clip ran off its end)
        void Update()
        {
            foreach (var s in m_States.ToArray()) s.Fire(gameObject);
        }
    }

    public class RuntimeAnimatorController : Object { public AnimationClip[] animationClips { get; set; } }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> m_Params = new Dictionary<int, object>();
        readonly Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();
        public float speed { get; set; } = 1;
        public bool applyRootMotion { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public static int StringToHash(string name)
        {
            int h = 17;
            foreach (char c in name) h = h * 31 + c;
            return h;
        }

        T Get<T>(int id) { object o; return m_Params.TryGetValue(id, out o) ? (T)o : default(T); }
        public bool GetBool(int id) { return Get<bool>(id); }
        public void SetBool(string name, bool b) { m_Params[StringToHash(name)] = b; }
        public void SetBool(int id, bool b) { m_Params[id] = b; }
        public float GetFloat(int id) { return Get<float>(id); }
        public void SetFloat(string name, float f) { m_Params[StringToHash(name)] = f; }
        public void SetFloat(int id, float f) { m_Params[id] = f; }
        public int GetInteger(string name) { return Get<int>(StringToHash(name)); }
        public int GetInteger(int id) { return Get<int>(id); }
        public void SetInteger(string name, int n) { m_Params[StringToHash(name)] = n; }
        public void SetInteger(int id, int n) { m_Params[id] = n; }
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id)
        {
            m_Params[id] = true;
            if (runtimeAnimatorController == null || runtimeAnimatorController.animationClips == null) return;
            foreach (var c in runtimeAnimatorController.animationClips)
                if (StringToHash(c.name) == id) { var s = new AnimationState { clip = c, name = c.name }; s.Start(0); m_Playing.Add(s); }
        }
        readonly List<AnimationState> m_Playing = new List<AnimationState>();
        void Update() { foreach (var s in m_Playing.ToArray()) { s.Fire(gameObject); if (!s.m_bWasOn) m_Playing.Remove(s); } }
        public void ResetTrigger(int id) { m_Params[id] = false; }
        public void SetLayerWeight(int layer, float w) { m_LayerWeights[layer] = w; }
    }
}
