/*
 * Base for settings components. It holds the section and key a setting is stored under, and a
 * dirty flag that fires OnDirtyFlagChanged only when the flag actually flips.
 */
using UnityEngine;
using System;

public abstract class ConfigurableDataBase : MonoBehaviour
{
    /// <summary>
    /// Starts with an empty handler, so it can be raised without a null check.
    /// </summary>
    public event Action<bool> OnDirtyFlagChanged = a => { };

    
    [ConfigurationSection]
    [SerializeField] protected string m_Section;
    [SerializeField] protected string m_Key;


    public string Section { get { return m_Section; } }
    public string Key { get { return m_Key; } }

    private bool m_IsDirty = false;
    public bool IsDirty
    {
        get
        {
            return m_IsDirty;
        }
        protected set
        {
            // Setting the same value twice raises nothing.
            if (value != m_IsDirty)
            {
                m_IsDirty = value;
                OnDirtyFlagChanged(value);
            }
        }
    }

    public abstract Type DataType
    {
        get;
    }


    public abstract void Load();
    public abstract void Save();
}
