/*
 * Reads "key value" lines from a Unity TextAsset one at a time. Each line is split at its first
 * tab, or at its first space when there is no tab. Blank and "//" comment lines come back with an
 * empty key.
 */
using System;
using System.IO;

using UnityEngine;

public class KeyValueReader : IDisposable
{
    public KeyValueReader(TextAsset textAsset)
    {
        m_stringReader = new StringReader(textAsset.text);
        m_fileName = textAsset.name;
    }
    
    public bool IsOpen
    {
        get { return m_stringReader != null; }
    }

    /// <summary>
    /// Returns false only at the end of the text. Skipped lines return true with an empty key, so
    /// callers should ignore empty keys.
    /// </summary>
    public bool ReadLine(out string key, out string value)
    {
        key = string.Empty;
        value = string.Empty;
        
        string line = m_stringReader.ReadLine();
        
        // end
        if (line == null)
        {
            return false;
        }

        // Trim runs only when an end character is whitespace, which avoids allocating a new string
        // for most lines.
        if (line.Length > 0 && 
            (Char.IsWhiteSpace(line[0]) || Char.IsWhiteSpace(line[line.Length - 1])))
        {
            line = line.Trim();
        }
        
        // skip comment / empty lines
        if (line.Length == 0 || line.StartsWith("//"))
        {
            return true;
        }
        
        // check is taxt or tab exist
        int endOfKey = line.IndexOf('\t');
        
        if (endOfKey == -1)
            endOfKey = line.IndexOf(' ');
        
        if (endOfKey == -1)
        {
            key = line;
            return true;
        }
        
        // Example: "title\t  Hello world" gives key "title" and value "Hello world", while "a
        // b\tc" gives key "a b" because a tab wins over spaces.
        key = line.Substring(0, endOfKey);
        
        // gap text/tab/' '
        for (; endOfKey < line.Length && 
             (line[endOfKey] == ' ' || line[endOfKey] == '\t'); ++endOfKey);
        
        value = line.Substring(endOfKey);
        return true;        
    }

    public void Close()
    {
        if (m_stringReader != null)
        {
            m_stringReader.Close();
            m_stringReader = null;
        }
    }

    #region --- Implements IDisposable
    public void Dispose()
    {
        Close();
    }
    #endregion
    
    private StringReader m_stringReader;
    
    private string m_fileName = string.Empty;

}
