/*
 * Groups settings components into one list per section and loads or saves them in bulk. Awake
 * creates a list for each entry of Configuration.s_Sections and files each holder's
 * ConfigurableDataBase components. It then loads them all. Saving writes every setting first, then
 * calls Configuration.Save once.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;


public class Configurables : MonoBehaviour
{
    [SerializeField] private List<Transform> m_ConfigurablesHolders;

    private Dictionary<string, List<ConfigurableDataBase>> m_ConfigurableTables;
    public Dictionary<string, List<ConfigurableDataBase>> ConfigurableTables
    {
        get { return m_ConfigurableTables; }
        set { m_ConfigurableTables = value; }
    }

    private void Awake()
    {
        m_ConfigurableTables = new Dictionary<string, List<ConfigurableDataBase>>();

        foreach (string section in Configuration.s_Sections)
        {
            m_ConfigurableTables.Add(section, new List<ConfigurableDataBase>());
        }

        foreach (Transform holder in m_ConfigurablesHolders)
        {
            // GetComponents reads only the holder object itself, not its children.
            ConfigurableDataBase[] configurables = holder.GetComponents<ConfigurableDataBase>();
            if (configurables.Length > 0)
            { 
                // The whole holder is filed under the section of its first component. A section
                // missing from s_Sections makes this indexer throw.
                m_ConfigurableTables[configurables[0].Section].AddRange(configurables);
            }
        }


        Load();
    }


    /// <summary>
    /// Linear search that returns the first setting with a matching key, or null. An unknown
    /// section throws from the dictionary indexer.
    /// </summary>
    public ConfigurableDataBase GetConfigurable(string section, string key)
    {
        foreach (ConfigurableDataBase configurable in m_ConfigurableTables[section])
        { 
            if (configurable.Key == key)
            {
                return configurable;
            }
        }

        return null;
    }

    public ReadOnlyCollection<ConfigurableDataBase> GetAllConfigurableInSection(string section)
    {
        return m_ConfigurableTables[section].AsReadOnly();
    }

    /// <summary>
    /// Writes each setting in the section, then persists Configuration once.
    /// </summary>
    public void SaveSection(string section)
    {
        foreach (ConfigurableDataBase configurable in m_ConfigurableTables[section])
        {
            configurable.Save();
        }

        Configuration.Save();
    }

    /// <summary>
    /// Only reloads values; nothing is persisted.
    /// </summary>
    public void LoadSection(string section)
    {
        foreach (ConfigurableDataBase configurable in m_ConfigurableTables[section])
        {
            configurable.Load();
        }
    }

    public void Save()
    {
        foreach (var table in m_ConfigurableTables)
        {
            foreach (ConfigurableDataBase configurable in table.Value)
            {
                configurable.Save();
            }
        }

        Configuration.Save();
    }

    public void Load()
    {
        foreach (var table in m_ConfigurableTables)
        {
            foreach (ConfigurableDataBase configurable in table.Value)
            {
                configurable.Load();
            }
        }
    }
}
