/*
 * Shows a given Hint object on the loading screen. Init activates and initializes it, UpdateAnim
 * advances its animation, and Clean tears it down and hides it; Init must run first, since the
 * other two use the stored hint.
 */
using UnityEngine;

public class ModelHintUpdater : BaseHintUpdater
{
    [SerializeField]
    private Transform m_modelParent;

    [SerializeField]
    private CameraAdapter m_cameraAdapter;

    private Hint m_hintInGame = null;

    public override void Init(Hint hint)
    {
        m_hintInGame = hint;
        m_hintInGame.gameObject.SetActive(true);
        m_hintInGame.Init();
    }

    public override void UpdateAnim(float timeStep)
    {
        m_hintInGame.UpdateAnimation(timeStep);
    }

    public override void Clean()
    {
        m_hintInGame.Clean();
        m_hintInGame.gameObject.SetActive(false);
    }
}
