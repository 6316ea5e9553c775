using UnityEngine;

public class DeathEffect : Effect
{
    // methods
    /// <summary>
    /// Play pooled effect with 'delay' seconds delay
    /// </summary>
    /// <param name="delay"></param>
    public override void Play(float delay = 0f, PlayerController player = null)
    {
        // Needs a player despite the null default, and tints each particle material with the
        // player's color.
        foreach (var particle in Particles)
        {
            particle.GetComponent<ParticleSystemRenderer>().material.color = player.PlayerColor;
        }

        AudioManager.Play3dSoundAtCamera("Destroyed0", 1f, false);

        base.Play(delay, player);
    }
}
