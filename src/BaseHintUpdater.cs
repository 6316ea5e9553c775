/*
 * Base for components that set up, step each frame and tear down a hint.
 */
using UnityEngine;

public abstract class BaseHintUpdater : MonoBehaviour
{
    public bool IsPlaying = false;

    public abstract void Init(Hint prefab);
    public abstract void UpdateAnim(float timeStep);
    public abstract void Clean();
}
