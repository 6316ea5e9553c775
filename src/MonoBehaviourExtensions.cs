/*
 * Runs an action after a delay in scaled seconds through a coroutine on the given behaviour, so
 * deactivating or destroying its game object cancels the call.
 */
using System;
using System.Collections;
using UnityEngine;

public static class MonoBehaviourExtensions
{
    public static void Invoke(this MonoBehaviour me, Action action, float time)
    {
        me.StartCoroutine(executeAfterTime(action, time));
    }
 
    private static IEnumerator executeAfterTime(Action action, float delay)
    {
        yield return new WaitForSeconds(delay);
        action();
    }
}
