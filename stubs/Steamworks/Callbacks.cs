// Stand-in for Steamworks.NET's callback machinery (Callback<T>, CallResult<T>, SteamAPI.RunCallbacks):
// what the stand-in Steam client posts is queued and handed to the registered handlers when
// SteamAPI.RunCallbacks runs, as the Steam client does.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamAPI
    {
        /// <summary>
        /// Dispatches the callbacks and call results posted before this call, in posting order. What
        /// a handler posts waits for the next call. Does nothing while the Steam client is not running.
        /// </summary>
        public static void RunCallbacks()
        {
            if (!SteamHost.IsRunning)
            {
                return;
            }
            CallbackDispatcher.Run();
        }
    }

    /// <summary>
    /// A handler for every callback of type T. Handlers stay registered until the host resets Steam.
    /// </summary>
    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        private readonly DispatchDelegate m_Func;

        private Callback(DispatchDelegate func)
        {
            m_Func = func;
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            Callback<T> callback = new Callback<T>(func);
            CallbackDispatcher.s_Callbacks.Add(callback);
            return callback;
        }

        internal static void Dispatch(T param)
        {
            // Handlers registered while dispatching get the next callback, not this one.
            foreach (object registered in CallbackDispatcher.s_Callbacks.ToArray())
            {
                Callback<T> callback = registered as Callback<T>;
                if (callback != null && callback.m_Func != null)
                {
                    CallbackDispatcher.Invoke(() => callback.m_Func(param));
                }
            }
        }
    }

    /// <summary>
    /// A handler for the result of one asynchronous call, named with Set.
    /// </summary>
    public sealed class CallResult<T>
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private readonly APIDispatchDelegate m_Func;
        private SteamAPICall_t m_hAPICall;

        private CallResult(APIDispatchDelegate func)
        {
            m_Func = func;
        }

        public static CallResult<T> Create(APIDispatchDelegate func)
        {
            return new CallResult<T>(func);
        }

        /// <summary>
        /// Waits for the result of hAPICall instead of any earlier call.
        /// </summary>
        public void Set(SteamAPICall_t hAPICall)
        {
            m_hAPICall = hAPICall;
            if (hAPICall.m_SteamAPICall == 0)
            {
                CallbackDispatcher.s_CallResults.Remove(this);
            }
            else if (!CallbackDispatcher.s_CallResults.Contains(this))
            {
                CallbackDispatcher.s_CallResults.Add(this);
            }
        }

        internal static void Complete(SteamAPICall_t hAPICall, T param, bool bIOFailure)
        {
            foreach (object waiting in CallbackDispatcher.s_CallResults.ToArray())
            {
                CallResult<T> callResult = waiting as CallResult<T>;
                if (callResult != null && callResult.m_hAPICall.m_SteamAPICall == hAPICall.m_SteamAPICall)
                {
                    callResult.m_hAPICall = new SteamAPICall_t();
                    CallbackDispatcher.s_CallResults.Remove(callResult);
                    if (callResult.m_Func != null)
                    {
                        CallbackDispatcher.Invoke(() => callResult.m_Func(param, bIOFailure));
                    }
                }
            }
        }
    }

    /// <summary>
    /// The queue of posted callbacks and call results, and the registered handlers.
    /// </summary>
    internal static class CallbackDispatcher
    {
        internal static readonly List<object> s_Callbacks = new List<object>();
        internal static readonly List<object> s_CallResults = new List<object>();
        private static readonly Queue<Action> s_Pending = new Queue<Action>();
        private static ulong s_LastAPICall;

        internal static void Post<T>(T param)
        {
            s_Pending.Enqueue(() => Callback<T>.Dispatch(param));
        }

        internal static SteamAPICall_t NewAPICall()
        {
            return new SteamAPICall_t(++s_LastAPICall);
        }

        internal static void PostCallResult<T>(SteamAPICall_t hAPICall, T param, bool bIOFailure)
        {
            s_Pending.Enqueue(() => CallResult<T>.Complete(hAPICall, param, bIOFailure));
        }

        /// <summary>
        /// Queues work that changes the client's state when callbacks run (e.g. stats arriving).
        /// </summary>
        internal static void PostAction(Action action)
        {
            s_Pending.Enqueue(action);
        }

        internal static void Run()
        {
            int count = s_Pending.Count;
            for (int i = 0; i < count && s_Pending.Count > 0; i++)
            {
                s_Pending.Dequeue()();
            }
        }

        // A throwing handler is logged, as the Steam callback loop does, and the others still run.
        internal static void Invoke(Action handler)
        {
            try
            {
                handler();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }

        internal static void Reset()
        {
            s_Callbacks.Clear();
            s_CallResults.Clear();
            s_Pending.Clear();
            s_LastAPICall = 0;
        }
    }
}
