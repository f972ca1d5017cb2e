using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Reads and writes "key=value" lines under "[section]" headers of one ini file. Section and key
/// names match ignoring case; a value read back loses surrounding spaces and one pair of double
/// quotes.
/// </summary>
internal sealed class IniFile
{
    private readonly string path;

    public IniFile(string path)
    {
        this.path = path;
    }

    public bool KeyExists(string key, string section)
    {
        return FindKey(ReadLines(), key, section, out _) >= 0;
    }

    /// <summary>
    /// Returns an empty string when the file, the section or the key is missing.
    /// </summary>
    public string Read(string key, string section)
    {
        List<string> lines = ReadLines();
        int index = FindKey(lines, key, section, out _);
        if (index < 0)
        {
            return string.Empty;
        }
        string value = lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
        if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
        {
            value = value.Substring(1, value.Length - 2);
        }
        return value;
    }

    /// <summary>
    /// Replaces the key's line, or adds it at the end of its section, or adds the section at the
    /// end of the file. A missing file is created.
    /// </summary>
    public void WriteValue(string key, string value, string section)
    {
        List<string> lines = ReadLines();
        int index = FindKey(lines, key, section, out int sectionEnd);
        string line = key + "=" + value;
        if (index >= 0)
        {
            lines[index] = line;
        }
        else if (sectionEnd >= 0)
        {
            lines.Insert(sectionEnd, line);
        }
        else
        {
            lines.Add("[" + section + "]");
            lines.Add(line);
        }
        File.WriteAllLines(path, lines);
    }

    private List<string> ReadLines()
    {
        return File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
    }

    /// <summary>
    /// Returns the index of the key's line, or -1. sectionEnd is the index after the last
    /// non-blank line of the section, or -1 when the section is missing.
    /// </summary>
    private static int FindKey(List<string> lines, string key, string section, out int sectionEnd)
    {
        sectionEnd = -1;
        bool inSection = false;
        for (int i = 0; i < lines.Count; i++)
        {
            string line = lines[i].Trim();
            if (line.StartsWith("[") && line.EndsWith("]"))
            {
                if (inSection)
                {
                    return -1;
                }
                inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                if (inSection)
                {
                    sectionEnd = i + 1;
                }
                continue;
            }
            if (!inSection || line.Length == 0)
            {
                continue;
            }
            sectionEnd = i + 1;
            int equals = line.IndexOf('=');
            if (equals > 0 && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
            {
                return i;
            }
        }
        return -1;
    }
}
