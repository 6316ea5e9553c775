// Stand-in for Unity's UnityEngine.Animator (engine not available here): no state machine runs and nothing moves.
// The animator keeps its parameters (bool, int, float, trigger) by name and reads them back; a trigger stays set,
// since no transition consumes it. Play records the state asked for and ForceStateNormalizedTime the point of its
// cycle.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private enum Kind { Bool, Int, Float, Trigger }

        // A list of structs, so that Instantiate gives the clone its own copy.
        [Serializable]
        private struct Parameter
        {
            public string Name;
            public Kind Kind;
            public float Value;
        }

        private List<Parameter> m_Parameters = new List<Parameter>();
        private string m_CurrentState;
        private float m_NormalizedTime;

        public float speed { get; set; } = 1f;

        private void Set(string name, Kind kind, float value)
        {
            for (int i = 0; i < m_Parameters.Count; i++)
                if (m_Parameters[i].Name == name && (m_Parameters[i].Kind == kind || (kind == Kind.Bool && m_Parameters[i].Kind == Kind.Trigger)))
                {
                    m_Parameters[i] = new Parameter { Name = name, Kind = m_Parameters[i].Kind, Value = value };
                    return;
                }
            m_Parameters.Add(new Parameter { Name = name, Kind = kind, Value = value });
        }

        private float Get(string name, Kind kind)
        {
            foreach (Parameter p in m_Parameters)
                if (p.Name == name && (p.Kind == kind || (kind == Kind.Bool && p.Kind == Kind.Trigger))) return p.Value;
            return 0f;
        }

        public void SetBool(string name, bool value) { Set(name, Kind.Bool, value ? 1f : 0f); }
        public bool GetBool(string name) { return Get(name, Kind.Bool) != 0f; }

        public void SetInteger(string name, int value) { Set(name, Kind.Int, value); }
        public int GetInteger(string name) { return (int)Get(name, Kind.Int); }

        public void SetFloat(string name, float value) { Set(name, Kind.Float, value); }
        public float GetFloat(string name) { return Get(name, Kind.Float); }

        public void SetTrigger(string name) { Set(name, Kind.Trigger, 1f); }

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime)
        {
            m_CurrentState = stateName;
            if (!float.IsNegativeInfinity(normalizedTime)) m_NormalizedTime = normalizedTime;
        }

        // Unity's old call that jumps the current state to a point of its cycle.
        public void ForceStateNormalizedTime(float normalizedTime) { m_NormalizedTime = normalizedTime; }
    }
}
