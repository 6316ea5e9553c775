/*
 * Typed setting value: SetValue marks it dirty, and Save writes it to Configuration and clears the
 * flag. Load only clears the flag, so subclasses must read the value.
 */
using UnityEngine;

public abstract class ConfigurableData<T> : ConfigurableDataBase
{
    [SerializeField] protected T m_DefaultValue;
    protected T m_Value;


    public void SetValue(T value)
    {
        m_Value = value;
        IsDirty = true;
    }

    public T GetValue()
    {
        return m_Value;
    }
    

    public override void Save()
    {
        IsDirty = false;
        Configuration.SetValue<T>(Section, Key, m_Value);
    }

    public override void Load()
    {
        IsDirty = false;
    }
}
