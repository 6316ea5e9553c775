/*
 * Bool setting that reads its value from Configuration by section and key, falling back to the
 * serialized default.
 */
using System;
using UnityEngine;

public class ConfigurableBoolean : ConfigurableData<bool>
{   
    public override Type DataType
    {
        get
        {
            return typeof(bool);
        }
    }

    public override void Load()
    {
        base.Load();

        m_Value = Configuration.GetBool(Section, Key, m_DefaultValue);
    }
}
