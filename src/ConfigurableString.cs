/*
 * String setting that reads its value from Configuration by section and key, falling back to the
 * serialized default.
 */
using System;
using UnityEngine;

public class ConfigurableString : ConfigurableData<string>
{
    public override Type DataType
    {
        get
        {
            return typeof(string);
        }
    }

    public override void Load()
    {
        base.Load();

        m_Value = Configuration.GetString(Section, Key, m_DefaultValue);
    }
}
