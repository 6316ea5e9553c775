/*
 * Float setting that reads its value from Configuration by section and key, falling back to the
 * serialized default.
 */
using System;
using UnityEngine;

public class ConfigurableFloat : ConfigurableData<float>
{
    public override Type DataType
    {
        get
        {
            return typeof(float);
        }
    }

    public override void Load()
    {
        base.Load();

        m_Value = Configuration.GetFloat(Section, Key, m_DefaultValue);
    }
}
