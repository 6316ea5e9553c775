using UnityEngine;

/// <summary>
/// Added to every player when "EnableAiReplacementInGame" is on. Once a human's seat is handed to AI
/// (NetworkMgr.SetPlayerDisconnectSettings when the player drops), the human input driver is swapped
/// for an AIInputDriver that plays on.
/// </summary>
public class InputDriverSwitch : MonoBehaviour
{
    void Update()
    {
        PlayerController controller = GetComponent<PlayerController>();
        if (!MatchManager.Instance.IsAIPlayer(controller.Identity))
            return;

        // A player that was AI from the start keeps its driver.
        if (GetComponent<AIInputDriver>() == null)
        {
            Destroy(GetComponent<BaseInputDriver>());
            AIInputDriver driver = gameObject.AddComponent<AIInputDriver>();
            driver.movingMethod = AIInputDriver.MovingMethod.StupidGreedy;
            driver.Init(FindObjectOfType<AIManager>());
            InputBufferMgr.Ins.AddPlayerInputBuff(controller.Identity, driver, true, true);
        }

        Destroy(this);
    }
}
