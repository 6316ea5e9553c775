// Stand-in for the INIParser script class (a small INI file reader/writer used by Configuration):
// a working replacement. The opened file is held in memory as ordered sections of key=value lines;
// WriteValue changes only memory, Save writes it back to the opened path, Close saves and forgets it.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

public class INIParser
{
    // Sections and keys keep the order they were first read or written in.
    private readonly List<KeyValuePair<string, List<KeyValuePair<string, string>>>> m_Sections =
        new List<KeyValuePair<string, List<KeyValuePair<string, string>>>>();

    private string m_FilePath;

    /// <summary>
    /// Reads the INI file at path, or creates it empty when it does not exist. Later Save calls write
    /// to this path.
    /// </summary>
    public void Open(string path)
    {
        m_Sections.Clear();
        m_FilePath = path;

        if (File.Exists(path))
        {
            parse(File.ReadAllLines(path, Encoding.UTF8));
        }
        else
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            File.WriteAllText(path, string.Empty);
        }
    }

    /// <summary>
    /// Writes every section to the opened file. Does nothing when no file is open.
    /// </summary>
    public void Save()
    {
        if (m_FilePath == null)
        {
            return;
        }

        StringBuilder sb = new StringBuilder();
        foreach (var section in m_Sections)
        {
            sb.Append('[').Append(section.Key).Append(']').Append('\n');
            foreach (var entry in section.Value)
            {
                sb.Append(entry.Key).Append('=').Append(entry.Value).Append('\n');
            }
            sb.Append('\n');
        }
        File.WriteAllText(m_FilePath, sb.ToString(), new UTF8Encoding(false));
    }

    /// <summary>
    /// Saves, then forgets the file and its contents.
    /// </summary>
    public void Close()
    {
        Save();
        m_FilePath = null;
        m_Sections.Clear();
    }

    public string ReadValue(string section, string key, string defaultValue)
    {
        string value;
        return tryGet(section, key, out value) ? value : defaultValue;
    }

    public int ReadValue(string section, string key, int defaultValue)
    {
        string text;
        int value;
        if (tryGet(section, key, out text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
        {
            return value;
        }
        return defaultValue;
    }

    public float ReadValue(string section, string key, float defaultValue)
    {
        string text;
        float value;
        if (tryGet(section, key, out text) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
        {
            return value;
        }
        return defaultValue;
    }

    public void WriteValue(string section, string key, string value)
    {
        set(section, key, value ?? string.Empty);
    }

    public void WriteValue(string section, string key, int value)
    {
        set(section, key, value.ToString(CultureInfo.InvariantCulture));
    }

    public void WriteValue(string section, string key, float value)
    {
        set(section, key, value.ToString(CultureInfo.InvariantCulture));
    }

    private void parse(string[] lines)
    {
        List<KeyValuePair<string, string>> current = null;
        foreach (string raw in lines)
        {
            string line = raw.Trim();
            if (line.Length == 0 || line[0] == ';' || line[0] == '#')
            {
                continue;
            }

            if (line[0] == '[' && line[line.Length - 1] == ']')
            {
                current = getSection(line.Substring(1, line.Length - 2).Trim(), true);
                continue;
            }

            int eq = line.IndexOf('=');
            if (eq < 0 || current == null)
            {
                // Lines that are neither a section header nor key=value inside a section are skipped.
                continue;
            }

            string key = line.Substring(0, eq).Trim();
            string value = line.Substring(eq + 1).Trim();
            setIn(current, key, value);
        }
    }

    private List<KeyValuePair<string, string>> getSection(string name, bool create)
    {
        foreach (var section in m_Sections)
        {
            if (section.Key == name)
            {
                return section.Value;
            }
        }
        if (!create)
        {
            return null;
        }
        var entries = new List<KeyValuePair<string, string>>();
        m_Sections.Add(new KeyValuePair<string, List<KeyValuePair<string, string>>>(name, entries));
        return entries;
    }

    private bool tryGet(string section, string key, out string value)
    {
        var entries = getSection(section, false);
        if (entries != null)
        {
            foreach (var entry in entries)
            {
                if (entry.Key == key)
                {
                    value = entry.Value;
                    return true;
                }
            }
        }
        value = null;
        return false;
    }

    private void set(string section, string key, string value)
    {
        setIn(getSection(section, true), key, value);
    }

    private static void setIn(List<KeyValuePair<string, string>> entries, string key, string value)
    {
        for (int i = 0; i < entries.Count; i++)
        {
            if (entries[i].Key == key)
            {
                entries[i] = new KeyValuePair<string, string>(key, value);
                return;
            }
        }
        entries.Add(new KeyValuePair<string, string>(key, value));
    }
}
