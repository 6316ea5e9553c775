// Stand-in for Unity's legacy UnityEngine.Animation, AnimationState and AnimationClip (engine not available here):
// nothing moves. An Animation has one state per clip given to it (the `clip` property or AddClip, as a prefab's
// clip list would); Play(name) plays that state (false, with a warning, when there is none) and stops the others,
// Stop ends them. Clips carry no curves here, so a playing state plays until it is stopped.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
    }

    // Serializable so that Instantiate gives a cloned Animation its own states.
    [Serializable]
    public sealed class AnimationState
    {
        internal bool m_Playing;

        private AnimationState() { }

        internal AnimationState(string name, AnimationClip clip)
        {
            this.name = name;
            this.clip = clip;
        }

        public string name { get; set; }
        public AnimationClip clip { get; private set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public bool enabled { get { return m_Playing; } set { m_Playing = value; } }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        private AnimationClip m_Clip;
        private List<AnimationState> m_States = new List<AnimationState>();

        public AnimationClip clip
        {
            get { return m_Clip; }
            set
            {
                m_Clip = value;
                if (value != null && GetState(value.name) == null) m_States.Add(new AnimationState(value.name, value));
            }
        }

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState s in m_States) if (s.m_Playing) return true;
                return false;
            }
        }

        public AnimationState this[string name] { get { return GetState(name); } }

        private AnimationState GetState(string name)
        {
            foreach (AnimationState s in m_States) if (s.name == name) return s;
            return null;
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            AnimationState existing = GetState(newName);
            if (existing != null) m_States.Remove(existing);
            m_States.Add(new AnimationState(newName, clip));
        }

        public bool Play() { return m_Clip != null && Play(m_Clip.name); }

        public bool Play(string animation)
        {
            AnimationState state = GetState(animation);
            if (state == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            foreach (AnimationState s in m_States) if (s != state) { s.m_Playing = false; s.time = 0f; }
            state.time = 0f;
            state.m_Playing = true;
            return true;
        }

        public bool IsPlaying(string name)
        {
            AnimationState state = GetState(name);
            return state != null && state.m_Playing;
        }

        public void Stop()
        {
            foreach (AnimationState s in m_States) { s.m_Playing = false; s.time = 0f; }
        }

        public void Stop(string name)
        {
            AnimationState state = GetState(name);
            if (state != null) { state.m_Playing = false; state.time = 0f; }
        }

        public IEnumerator GetEnumerator() { return m_States.ToArray().GetEnumerator(); }
    }
}
