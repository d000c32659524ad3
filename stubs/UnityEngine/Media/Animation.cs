// Stand-in for Unity's legacy animation (engine not available here): Animation, AnimationState, AnimationClip.
// Clips have a name and a length but no curves, so nothing moves: playing states only run their time by
// dt * speed each frame (MediaEngine.Advance) and Once clips stop at their end.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public sealed class AnimationClip : Object
    {
        /// <summary>Length in seconds (settable here: the stand-in's clips have no curves to measure).</summary>
        public float length { get; set; }
        public WrapMode wrapMode { get; set; }
    }

    public sealed class AnimationState
    {
        internal bool playing;

        internal AnimationState(string name, AnimationClip clip)
        {
            this.name = name;
            this.clip = clip;
            wrapMode = clip.wrapMode;
        }

        public string name { get; set; }
        public AnimationClip clip { get; private set; }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
        public float length { get { return clip.length; } }

        internal void Step(float dt)
        {
            time += dt * speed;
            if (wrapMode != WrapMode.Default && wrapMode != WrapMode.Once)
                return; // Loop, PingPong and ClampForever keep playing (time runs on; the pose would wrap or clamp).
            if (time >= length || time < 0f)
            {
                // A Once clip stops at its end (the start when playing backwards) and rewinds.
                playing = false;
                time = 0f;
            }
        }
    }

    public sealed class Animation : Behaviour
    {
        List<AnimationState> states = new List<AnimationState>();
        AnimationClip clipValue;

        public Animation()
        {
            MediaEngine.animations.Add(this);
        }

        /// <summary>The default clip; it always has a state.</summary>
        public AnimationClip clip
        {
            get { return clipValue; }
            set
            {
                clipValue = value;
                if (value != null && StateOf(value) == null) AddClip(value, value.name);
            }
        }

        public AnimationState this[string name] { get { return states.Find(s => s.name == name); } }

        public bool isPlaying { get { return states.Exists(s => s.playing); } }

        public int GetClipCount() { return states.Count; }

        public void AddClip(AnimationClip clip, string newName)
        {
            states.RemoveAll(s => s.name == newName);
            states.Add(new AnimationState(newName, clip));
        }

        public bool Play() { return Play(PlayMode.StopSameLayer); }

        /// <summary>Plays the default clip from its state's current time, stopping the others (all share one layer).</summary>
        public bool Play(PlayMode mode)
        {
            AnimationState state = clipValue != null ? StateOf(clipValue) : null;
            if (state == null) return false;
            foreach (AnimationState s in states)
            {
                if (s != state && s.playing)
                {
                    s.playing = false;
                    s.time = 0f;
                }
            }
            state.playing = true;
            return true;
        }

        /// <summary>Stops every state; stopping also rewinds.</summary>
        public void Stop()
        {
            foreach (AnimationState s in states)
            {
                s.playing = false;
                s.time = 0f;
            }
        }

        public void Rewind()
        {
            foreach (AnimationState s in states) s.time = 0f;
        }

        AnimationState StateOf(AnimationClip c)
        {
            AnimationState named = this[c.name];
            return named != null && named.clip == c ? named : states.Find(s => s.clip == c);
        }

        internal void Advance(float dt)
        {
            if (!isActiveAndEnabled) return;
            foreach (AnimationState s in states)
                if (s.playing) s.Step(dt);
        }

        protected internal override void OnCloned(Object original, Dictionary<Object, Object> map)
        {
            // The copy has the same clips in fresh states.
            List<AnimationState> old = states;
            states = new List<AnimationState>();
            foreach (AnimationState s in old) states.Add(new AnimationState(s.name, s.clip));
            MediaEngine.animations.Add(this);
        }
    }
}
