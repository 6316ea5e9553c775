/*
 * Int setting that reads its value from Configuration by section and key, with the serialized
 * default as fallback.
 */
using System;
using UnityEngine;

public class ConfigurableInt : ConfigurableData<int>
{
    public override Type DataType
    {
        get
        {
            return typeof(int);
        }
    }

    public override void Load()
    {
        base.Load();

        m_Value = Configuration.GetInt(Section, Key, m_DefaultValue);
    }
}
