/*
 * Grid effect that kills any player who enters or stays on its grid, then burns out on its own.
 * _Init stores the grid, starts the fire particle if one is set and not already playing, and arms
 * the timer. _Update then adds elapsed time until extinctTime is reached, stops the particle and
 * flags the effect so that IsToRemove reports true.
 */
using UnityEngine;

public class BurningEffect : GridEffect
{
	public float extinctTime = 3.0f;
	private ParticleSystem fireParticle;
    private GridBase m_TargetGrid;
    private bool isActive = false;
    private bool isExtinct = false;
    public float extinctCounter = 0.0f;

    public GridEffectEnum GetEffectEnum()
    {
        return GridEffectEnum.Burning;
    }

    public void OnPlayerEnterGrid(int identity)
    {
        MapManager.GetPlayer(identity).ChangeStatus((int)StatusManager.StatusIdentity.Dead);
    }

    public void OnPlayerLeaveGrid(int identity)
    {
    }

    public void OnPlayerStayGrid(int identity)
    {
			MapManager.GetPlayer(identity).ChangeStatus((int)StatusManager.StatusIdentity.Dead);
    }

    public void OnPlayerTakeOverGrid(int identity)
    {
    }

    public bool OnReplace()
    {
        return true;
    }

    public bool IsExclusive()
    {
        return false;
    }

    public void _Update(float deltaTime)
    {
        // Time only counts once _Init has set isActive, so an effect that is never initialised
        // never burns out.
        if (isActive)
        {
            extinctCounter += deltaTime;
            // With extinctTime 3 and 0.5 s steps, the counter reaches 3.0 on the sixth step and
            // the fire goes out.
            if (extinctCounter >= extinctTime)
            {
                isExtinct = true;
                _Terminate();
            }
        }
    }

    public void _Init(GridBase grid)
    {
        m_TargetGrid = grid;
        if (fireParticle != null && !fireParticle.isPlaying)
        {
            fireParticle.Play();
        }

        isActive = true;
    }

    public bool IsToRemove()
    {
        return isExtinct;
    }

    public void _Terminate()
    {
        fireParticle.Stop();
    }

    public void SetParticleEffect(ParticleSystem ps)
    {
        fireParticle = ps;
    }

    /// <summary>
    /// Resetting the counter means the new duration is counted from zero, not from time already
    /// spent.
    /// </summary>
    public void SetExtinctTime(float f) { extinctTime = f; extinctCounter = 0.0f; }
}
