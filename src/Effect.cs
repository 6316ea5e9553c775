/*
 * Plays a set of particle systems, either after an optional delay or on Start, and can destroy its
 * own object DestroyDelay seconds after playing. Subclasses hook in by overriding either Play.
 */
using UnityEngine;

public class Effect : MonoBehaviour {
    public bool PlayOnStart = true;
    public bool SelfDestroyOnPlay = true;
    public float DestroyDelay = 5f;
    public ParticleSystem[] Particles;

    protected PlayerController m_EffectedPlayer;

    private void Start() {
        if (PlayOnStart)
            Play();
    }

    public virtual void Play(float delay = 0, PlayerController player = null) {
        m_EffectedPlayer = player;
        // Invoke runs the parameterless Play by name after the given number of seconds.
        Invoke("Play", delay);
    }

    protected virtual void Play() {
        foreach (var particlesystem in Particles)
            particlesystem.Play();
        
        if (SelfDestroyOnPlay)
            Destroy(gameObject, DestroyDelay);
    }

    public virtual void Pause() {
        foreach (var particlesystem in Particles)
            particlesystem.Pause();
    }
}
