/*
 * Base hint component holding a text key and player 0's input set; subclasses call base.Init so
 * InputSet is bound before their animation reads it.
 */
using UnityEngine;

public class Hint : MonoBehaviour
{
    private string m_HintTextKey;

    public string HintTextKey
    {
        get { return m_HintTextKey; }
        set
        {
            m_HintTextKey = value;
        }
    }

    public enum HintType
    {
        Level,
        Model
    }

    protected PlayerInputSet InputSet;

    public virtual void Init()
    {
        InputSet = InputControlManager.Instance.GetPlayerInputSet(0);
    }

    public virtual void UpdateAnimation(float deltaTime)
    {

    }

    public virtual void Clean()
    {

    }
}
