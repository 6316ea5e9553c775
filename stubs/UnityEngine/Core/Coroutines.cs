// Stand-in for Unity's coroutine scheduler and Invoke timers (engine not available here). A coroutine's first
// step runs inside StartCoroutine; later steps run in the frame phases (EngineHost) according to what it yielded.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Coroutines
    {
        static readonly List<Coroutine> s_All = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Coroutine co = new Coroutine { m_Owner = owner, m_Root = routine, m_MethodName = methodName };
            co.m_Stack.Add(routine);
            s_All.Add(co);
            Advance(co);
            return co;
        }

        // Runs the coroutine until it waits on something or ends.
        static void Advance(Coroutine co)
        {
            while (!co.m_Done)
            {
                if (co.m_Owner.m_Destroyed || !co.m_Owner.gameObject.activeInHierarchy) { Finish(co); return; }
                IEnumerator top = co.m_Stack[co.m_Stack.Count - 1];
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, co.m_Owner);
                    Finish(co);
                    return;
                }
                if (co.m_Done) return;
                if (!more)
                {
                    co.m_Stack.RemoveAt(co.m_Stack.Count - 1);
                    if (co.m_Stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                if (Wait(co, top.Current)) return;
            }
        }

        // Sets what the coroutine waits on; false when it can go on at once.
        static bool Wait(Coroutine co, object y)
        {
            co.m_WaitFrame = Time.frameCount;
            switch (y)
            {
                case CustomYieldInstruction custom:
                    if (!custom.keepWaiting) return false;
                    break;
                case IEnumerator nested:
                    co.m_Stack.Add(nested);
                    return false;
                case Coroutine child:
                    if (child.m_Done) return false;
                    break;
                case AsyncOperation op:
                    if (op.isDone) return false;
                    break;
                case WaitForSeconds w:
                    co.m_WaitUntil = Time.s_Time + w.m_Seconds;
                    break;
            }
            co.m_Wait = y;
            return true;
        }

        static void Finish(Coroutine co)
        {
            if (co.m_Done) return;
            co.m_Done = true;
            co.m_Wait = null;
            foreach (Coroutine w in s_All.ToArray())
                if (!w.m_Done && ReferenceEquals(w.m_Wait, co)) Resume(w);
        }

        static void Resume(Coroutine co)
        {
            co.m_Wait = null;
            Advance(co);
        }

        // After Update: the coroutines whose wait is over (not ones that yielded during this frame).
        internal static void StepFrame()
        {
            foreach (Coroutine co in s_All.ToArray())
            {
                if (co.m_Done || co.m_WaitFrame >= Time.frameCount) continue;
                switch (co.m_Wait)
                {
                    case WaitForEndOfFrame _:
                    case WaitForFixedUpdate _:
                        continue;
                    case Coroutine child:
                        if (!child.m_Done) continue;
                        break;
                    case AsyncOperation op:
                        if (!op.isDone) continue;
                        break;
                    case WaitForSeconds _:
                        if (Time.s_Time + 1e-5 < co.m_WaitUntil) continue;
                        break;
                    case CustomYieldInstruction custom:
                        bool keep;
                        try { keep = custom.keepWaiting; }
                        catch (Exception e) { Debug.LogException(e, co.m_Owner); Finish(co); continue; }
                        if (keep) continue;
                        break;
                }
                Resume(co);
            }
            s_All.RemoveAll(c => c.m_Done);
        }

        internal static void AfterFixedStep() { ResumeWaiting<WaitForFixedUpdate>(); }
        internal static void EndOfFrame() { ResumeWaiting<WaitForEndOfFrame>(); }

        static void ResumeWaiting<T>()
        {
            foreach (Coroutine co in s_All.ToArray())
                if (!co.m_Done && co.m_Wait is T) Resume(co);
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> which)
        {
            foreach (Coroutine co in s_All.ToArray())
                if (!co.m_Done && ReferenceEquals(co.m_Owner, owner) && which(co)) Finish(co);
        }

        internal static void StopAllOf(MonoBehaviour owner) { Stop(owner, c => true); }

        internal static void Reset() { s_All.Clear(); }
    }

    internal static class Invoker
    {
        sealed class Timer
        {
            public MonoBehaviour Target;
            public string Name;
            public MethodInfo Method;
            public double At;
            public bool Cancelled;
        }

        static readonly List<Timer> s_Timers = new List<Timer>();

        internal static void Add(MonoBehaviour target, string name, float time)
        {
            MethodInfo m = Engine.FindMethod(target.GetType(), name, 0);
            if (m == null)
            {
                Debug.LogError("Trying to Invoke method: " + target.GetType().Name + "." + name + " couldn't be called.");
                return;
            }
            s_Timers.Add(new Timer { Target = target, Name = name, Method = m, At = Time.s_Time + Math.Max(0f, time) });
        }

        // After the coroutine steps: calls the timers that are due, in the order they fall due.
        internal static void Step()
        {
            List<Timer> due = s_Timers.FindAll(t => !t.Cancelled && t.At <= Time.s_Time + 1e-6);
            due.Sort((a, b) => a.At.CompareTo(b.At));
            foreach (Timer t in due)
            {
                if (t.Cancelled) continue;
                if (t.Target.m_Destroyed) { t.Cancelled = true; continue; }
                t.Cancelled = true;
                Engine.Call(t.Target, t.Method);
            }
            s_Timers.RemoveAll(t => t.Cancelled);
        }

        internal static void Cancel(MonoBehaviour target, string name)
        {
            foreach (Timer t in s_Timers)
                if (ReferenceEquals(t.Target, target) && (name == null || t.Name == name)) t.Cancelled = true;
        }

        internal static bool IsInvoking(MonoBehaviour target, string name)
        {
            foreach (Timer t in s_Timers)
                if (!t.Cancelled && ReferenceEquals(t.Target, target) && (name == null || t.Name == name)) return true;
            return false;
        }

        internal static void Reset() { s_Timers.Clear(); }
    }
}
