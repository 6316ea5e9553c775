/*
 * Shakes this object's transform with random offsets that fade over a set time, and can also
 * vibrate local human players' controllers through Rewired. Shake starts an effect, and other code
 * must call _LateUpdate every frame to apply it, because no Unity update callback is defined here.
 * Instance returns the most recently awakened instance.
 */
using UnityEngine;

public class ShakeCamera : MonoBehaviour
{
    // settings
    private float m_ShakeAmount = 0.7f;

    // reference
    private static ShakeCamera instance;
    // member
    private float m_ShakeDuration;
    private float m_ShakeTimer;
    private bool m_UseJoystickVibration;

    // properties
    public static ShakeCamera Instance
    {
        get { return instance; }
        private set { instance = value; }
    }

    void Awake()
    {
        Instance = this;
        m_UseJoystickVibration = Configuration.GetBool("Game", "EnableJoystickVibration", true);
    }

    public void _LateUpdate(float timeStep)
    {
        updateShakeEffect(timeStep);
    }

    public void Shake(float amount, float duration)
    {
        m_ShakeDuration = duration;
        m_ShakeTimer = duration;
        m_ShakeAmount = amount;

        if (m_UseJoystickVibration)
        {
            // Vibration goes only to players that are both local and not AI, on motor 0, with the
            // same strength and duration as the shake.
            foreach (var playerMatchSettings in MatchManager.Instance.GetInGamePlayerMatchSettingsList())
            {
                if (playerMatchSettings.IsLocal == true && playerMatchSettings.IsAI == false)
                {
                    Rewired.ReInput.players.GetPlayer(playerMatchSettings.Identity).SetVibration(0, amount, duration);
                }
            }
        }
    }

    private void updateShakeEffect(float timeStep)
    {
        if (m_ShakeTimer > 0)
        {
            // Amplitude falls off with the square of the remaining fraction; for example, amount
            // 0.7 with half the time left gives at most 0.175. Each offset adds to the current
            // position.
            Vector2 shake = Random.insideUnitCircle * m_ShakeAmount * Mathf.Pow(m_ShakeTimer / m_ShakeDuration, 2);
            transform.position += (transform.right * shake.x + transform.up * shake.y);

            m_ShakeTimer -= timeStep;
        }
    }
}
