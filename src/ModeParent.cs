/*
 * Base class for environment modes: ModeManager calls Init, _Update, _EndGameUpdate, Terminate and
 * Exit, and subclasses report switching on or off through the settable callbacks.
 */
using System;
using UnityEngine;

public abstract class ModeParent : MonoBehaviour
{
    public delegate void ModeCallback(ModeParent mode);
    protected GameManager m_GameManager;
    protected ModeManager m_ModeManager;
    
    [SerializeField] protected Sprite m_ModeIcon;
    public abstract LevelSettings.GameEnvironment Environment { get; }

    public abstract void _Update(float deltaTime);
    public abstract void _EndGameUpdate(float deltaTime);
    public abstract void Init(GameManager gameManager, ModeManager modeManager);

    public Sprite ModeIcon => m_ModeIcon;

    private ModeCallback m_OnModeActivate;
    private ModeCallback m_OnModeDeactivate;
    /// <summary>
    /// Either callback may be null, so callers invoke them with ?.
    /// </summary>
    public ModeCallback OnModeActivate { get => m_OnModeActivate; set => m_OnModeActivate = value; }
    public ModeCallback OnModeDeactivate { get => m_OnModeDeactivate; set => m_OnModeDeactivate = value; }

    public virtual void Exit()
    {
        
    }

    public abstract void Terminate();

    /// <summary>
    /// Manhattan distance: (1, 2) and (4, 0) give 3 + 2 = 5.
    /// </summary>
    public int HDis(Vector2Int v1, Vector2Int v2)
    {
        return Mathf.Abs(v1.x - v2.x) + Mathf.Abs(v1.y - v2.y);
    }
}
