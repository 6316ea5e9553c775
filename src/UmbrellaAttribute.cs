/*
 * Timed attribute that only counts elapsed time. _Update adds each step, and IsFinished turns true
 * once the total passes the given duration plus 0.1 s. Enter and Leave do nothing.
 */
using UnityEngine;

public class UmbrellaAttribute : IGridAttribute
{
    private int m_Identity;

	private float m_Timer = 0;
    private float m_Time;

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}

	public void _Update(float timeStep)
    {
        m_Timer += timeStep;
    }

	public UmbrellaAttribute(int identity, float t)
    {
		m_Identity = identity;
        m_Time = t;
    }

	public int GetIdentity()
    {
		return m_Identity;
    }
	public bool IsFinished()
    {
        // For example, with t = 2.0 it finishes once the timer exceeds 2.1.
        return m_Timer > m_Time+0.1f;
    }

	public void Enter(PlayerController player)
    {
    }

	public void Leave(PlayerController player)
    {
    }
}
