/*
 * Grid effect that offers one umbrella pickup until the rain stops. The first player to enter
 * without an UmbrellaAttribute takes it: the umbrella object is hidden and the player gets an
 * UmbrellaAttribute that outlasts the remaining rain. _Update counts time and calls RainStop once
 * timeToStop is reached, which hides an unclaimed umbrella. After either event, IsToRemove reports
 * true.
 */
using UnityEngine;
public class UmbrellaEffect : GridEffect
{
	public UmbrellaEffect(float timeToStop)
    {
		this.timeToStop = timeToStop;
		this.timeCounter = 0;
    }

	private bool isConsumed = false;
    private bool rainStop = false;

	private float timeToStop;
	private float timeCounter;

    public void RainStop()
    {
        rainStop = true;
		// A consumed umbrella was already hidden when it was picked up, so only an unclaimed one
		// is hidden here.
		if(!isConsumed && m_Umbrella!=null)
		{
			m_Umbrella.SetActive(false);
		}
    }

	private GameObject m_Umbrella;
	public void SetUmbrellaPrefab(GameObject g)
    {
		m_Umbrella = g;
    }

    public void OnPlayerEnterGrid(int identity)
    {
		Debug.Log("cube enter");
        if (!isConsumed && !MapManager.GetPlayer(identity).HasAttribute(typeof(UmbrellaAttribute)))
        {
			Debug.Log("get umbrella "+identity);
			isConsumed = true;
			m_Umbrella.SetActive(false);
			// The duration covers the rain still left plus 0.5 s. For example, timeToStop 10 with
			// 4 s gone gives 6.5 s, and the attribute finishes 0.1 s after that.
			UmbrellaAttribute uA = new UmbrellaAttribute(identity, timeToStop-timeCounter+0.5f);
			MapManager.GetPlayer(identity).AddGridAttribute(uA, true);
        }
		
    }

    public void OnPlayerLeaveGrid(int identity)
    {
    }

    public void OnPlayerStayGrid(int identity)
    {
    }

    public void OnPlayerTakeOverGrid(int identity)
    {
    }

    public bool OnReplace()
    {
        return false;
    }

    public GridEffectEnum GetEffectEnum()
    {
        return GridEffectEnum.Umbrella;
    }

    public bool IsExclusive()
    {
        return false;
    }

    public bool IsToRemove()
    {
        return isConsumed || rainStop;
    }

    public void _Update(float deltaTime)
    {
		timeCounter += deltaTime;
        // From then on RainStop runs on every update; repeat calls just set the same flag and hide
        // the same object again.
        if(timeCounter >= timeToStop)
        {
            RainStop();
        }
    }

    public void _Init(GridBase grid)
    {
    }

    public void _Terminate()
    {
    }
}
