/*
 * Timed attribute that multiplies a player's grid speed multiplier. The constructor arms a
 * countdown, _Update subtracts each step, and IsFinished turns true below zero. Enter multiplies
 * GridAttributeSpeedMultiplier and Leave divides it back, so Enter must come first.
 */
using UnityEngine;

[System.Serializable]
public class SpeedUpAttribute : IGridAttribute
{
    private PlayerController m_Player;
    [SerializeField]
    private int m_Identity;
    private float m_Time;
    [SerializeField]
    private float m_SpeedMultiplyer;
    private float m_Timer;

    public SpeedUpAttribute(int identity, float time, float speedMultiplyer) {
        m_Identity = identity;
        m_Time = time;
        m_SpeedMultiplyer = speedMultiplyer;
        m_Timer = m_Time;
    }

    public int GetIdentity() {
        return m_Identity;
    }
    public bool IsFinished() {
        // The check is strictly below zero, so a timer landing exactly on 0 needs one more step.
        return m_Timer < 0f;
    }

	public void _Update(float timeStep) {
		m_Timer -= timeStep;
	}

    public void Enter(PlayerController player) {
        m_Player = player;
        m_Player.GridAttributeSpeedMultiplier *= m_SpeedMultiplyer;
    }

    public void Leave(PlayerController player) {
        m_Player.GridAttributeSpeedMultiplier /= m_SpeedMultiplyer;
    }
}
