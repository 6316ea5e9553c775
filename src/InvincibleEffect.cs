/*
 * Tints its particles with the player's color before playing, then follows that player's position
 * every frame.
 */
using UnityEngine;

public class InvincibleEffect : Effect {
    public override void Play(float delay = 0, PlayerController player = null) {
        foreach (var particlesystem in Particles) {
            particlesystem.GetComponent<ParticleSystemRenderer>().material.color = player.PlayerColor;
        }
        base.Play(delay, player);
    }

    private void Update() => transform.position = m_EffectedPlayer.transform.position;
}
