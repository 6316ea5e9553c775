/*
 * A ScriptableObject that keeps the latest registered MatchManager and announces each registration
 * to its listeners.
 */
using UnityEngine;
using UnityEngine.Events;

[CreateAssetMenu(fileName = "MatchManagerRegisterEventBroadcaster", menuName = "GlobalHandler/MatchManagerRegisterEventBroadcaster")]
public class MatchManagerRegisterEventBroadcaster : ScriptableObject
{
    [System.Serializable]
    public class OnMatchManagerRegisteredEvent : UnityEvent<MatchManager>
    {
    }

    public OnMatchManagerRegisteredEvent OnMatchManagerRegistered;

    public MatchManager MatchManager { get; private set; }

    public void RegisterMatchManager(MatchManager mgr)
    {
        // Stored before invoking, so listeners that read the property see the new manager.
        MatchManager = mgr;
        OnMatchManagerRegistered.Invoke(mgr);
        Debug.LogFormat("Match Manager Registered!", mgr);
    }
}
