// Stands in for the engine's legacy animation API (Unity 4: Animation, AnimationState, AnimationClip) and
// its particles (ParticleSystem, the legacy ParticleEmitter and ParticleRenderer). Headless: nothing moves.
// An Animation records which states play; a playing state's time runs on game time (Time.time, read
// when asked) at its speed, and a Once state stops at its end. No clip data exists here, so a state
// asked for by a name not added yet is made on the spot with a 1-second clip of that name.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public class AnimationClip : Object
    {
        public float length { get; set; } = 1f;   // settable here (the engine's is read-only)
        public WrapMode wrapMode { get; set; }
    }

    public class AnimationState
    {
        internal Animation anim;
        float t, stamp, spd = 1f;
        bool on;
        WrapMode wrap;

        public string name { get; set; }
        public AnimationClip clip { get; internal set; }
        public float weight { get; set; }
        public int layer { get; set; }
        public float length { get { return clip != null ? clip.length : 0f; } }
        public float time { get { Sync(); return t; } set { Sync(); t = value; } }
        public float normalizedTime { get { float l = length; return l > 0f ? time / l : 0f; } set { time = value * length; } }
        public float speed { get { return spd; } set { Sync(); spd = value; } }
        public WrapMode wrapMode { get { return wrap; } set { Sync(); wrap = value; } }
        public bool enabled { get { Sync(); return on; } set { Sync(); on = value; } }

        internal AnimationState Copy(Animation newOwner)
        {
            var s = (AnimationState)MemberwiseClone();
            s.anim = newOwner;
            return s;
        }

        // Brings time up to the present; a Once (or Default) state that passes its end stops and rewinds.
        void Sync()
        {
            float now = Time.time;
            bool running = on && (anim == null || (anim.enabled && anim.gameObject != null && anim.gameObject.activeInHierarchy));
            if (running && now > stamp && spd != 0f)
            {
                t += (now - stamp) * spd;
                WrapMode w = wrap != WrapMode.Default ? wrap : anim != null && anim.wrapMode != WrapMode.Default ? anim.wrapMode
                    : clip != null && clip.wrapMode != WrapMode.Default ? clip.wrapMode : WrapMode.Once;
                if (w == WrapMode.Once && (spd > 0f ? t >= length : t <= 0f)) { on = false; t = 0f; }
            }
            stamp = now;
        }
    }

    public class Animation : Behaviour, IEnumerable
    {
        public AnimationClip clip { get; set; }
        public WrapMode wrapMode { get; set; }

        // The states belong to one Animation: a copied component (Instantiate) takes copies of them.
        List<AnimationState> list;
        List<AnimationState> States
        {
            get
            {
                if (list == null) list = new List<AnimationState>();
                else if (list.Count > 0 && !ReferenceEquals(list[0].anim, this)) list = list.Select(s => s.Copy(this)).ToList();
                return list;
            }
        }

        AnimationState State(string name)
        {
            if (name == null) return null;
            AnimationState s = States.FirstOrDefault(x => x.name == name);
            if (s == null)
            {
                AnimationClip c = clip != null && clip.name == name ? clip : new AnimationClip { name = name };
                AddClip(c, name);
                s = States[States.Count - 1];
            }
            return s;
        }

        public AnimationState this[string name] { get { return State(name); } }
        public bool isPlaying { get { return States.Any(s => s.enabled); } }
        public bool IsPlaying(string name) { AnimationState s = States.FirstOrDefault(x => x.name == name); return s != null && s.enabled; }

        public bool Play() { return Play(PlayMode.StopSameLayer); }
        public bool Play(PlayMode mode)
        {
            string n = clip != null ? clip.name : States.Count > 0 ? States[0].name : null;
            return n != null && Play(n, mode);
        }
        // A state already playing goes on from where it is.
        public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
        {
            AnimationState s = State(animation);
            if (s == null) return false;
            foreach (AnimationState o in States)
                if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) { o.enabled = false; o.time = 0f; }
            s.enabled = true;
            s.weight = 1f;
            return true;
        }
        // Fading is not modelled: the others stop at once.
        public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer) { Play(animation, mode); }
        public void Stop() { foreach (AnimationState s in States) { s.enabled = false; s.time = 0f; } }
        public void Stop(string name) { AnimationState s = States.FirstOrDefault(x => x.name == name); if (s != null) { s.enabled = false; s.time = 0f; } }

        public void AddClip(AnimationClip clip, string newName)
        {
            RemoveClip(newName);
            States.Add(new AnimationState { anim = this, name = newName, clip = clip, wrapMode = clip != null ? clip.wrapMode : WrapMode.Default });
        }
        public void RemoveClip(string clipName) { States.RemoveAll(s => s.name == clipName); }
        public IEnumerator GetEnumerator() { return States.ToArray().GetEnumerator(); }
    }

    public class ParticleSystem : Component
    {
        bool playing;
        public bool isPlaying { get { return playing; } }
        public bool enableEmission { get; set; } = true;
        public bool loop { get; set; } = true;

        // With children, as the engine does by default.
        public void Play(bool withChildren = true) { foreach (var p in Targets(withChildren)) p.playing = true; }
        public void Stop(bool withChildren = true) { foreach (var p in Targets(withChildren)) p.playing = false; }
        ParticleSystem[] Targets(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this }; }
    }

    // The legacy particle emitter.
    public class ParticleEmitter : Component
    {
        public bool enabled { get; set; } = true;
        public bool emit { get; set; } = true;
    }

    public class ParticleRenderer : Renderer { }
}
