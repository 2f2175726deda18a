/*
 * Writes delimited text rows to a file through a StreamWriter. Write appends cells, each
 * optionally quoted and followed by the delimiter, and flattens collections into separate cells.
 * WriteLineEnd ends the row, and WriteLine does both. Close or Dispose releases the file, after
 * which WriteLine and the object Write throw.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;

public class CsvWriter : IDisposable
{
    public enum DelimiterType
    {
        Semicolon,
        Tab,
    }
    
    #region --- Creation/Destruction ---
    // ========================= //
    // CREATION/DESTRUCTION
    // ========================= //

    public CsvWriter(string path, bool append, int bufferSize)
    {
        // Encoding.UTF8 makes the file start with a byte order mark; the path-only constructor
        // uses the StreamWriter default encoding instead.
        m_writer = new StreamWriter(path, append, Encoding.UTF8, bufferSize);
    }
    
    /// <summary>
    /// Overwrites any existing file.
    /// </summary>
    public CsvWriter(string path, int bufferSize)
        : this(path, false, bufferSize)
    {
    }
    
    public CsvWriter(string path)
    {
        m_writer = new StreamWriter(path);
    }

    #endregion
    #region --- Properties ---
    // ========================= //
    // PROPERTIES
    // ========================= //
    
    public DelimiterType Delimiter 
    {
        get { return m_delimiter; }
        set { m_delimiter = value; }
    }
    
    public bool QuoteValues 
    {
        get { return m_quoteValues; }
        set { m_quoteValues = value; }
    }

    #endregion
    #region --- Methodes Public ---
    // ========================== //
    // METHODES PUBLIC
    // ========================== //

    public void WriteLine(params object[] args)
    {
        if (m_writer == null)
            throw new ArgumentException("Write CSV line failed");
        
        Write(args);
        WriteLineEnd();
    }
    
    public void Write(params object[] values)
    {
        if (m_writer == null)
            throw new ArgumentException("File closed");

        // Null entries are skipped and produce no cell.
        foreach (object o in values)
        {
            if (o == null)
                continue;
            
            // Strings are checked before IEnumerable because a string is itself a sequence of
            // chars. Other collections are flattened recursively, one cell per item, and anything
            // else uses ToString.
            if (o is string)
                Write(o as string);
            else
                if (o is IEnumerable)
                    foreach (var item in o as IEnumerable)
                        Write(item);
                else
                    Write(o.ToString());
        }
    }
    
    /// <summary>
    /// Every cell, including the last in a row, is followed by the delimiter, so each row ends with
    /// a trailing delimiter.
    /// </summary>
    public void Write(string value)
    {
        if (value == null)
            return;
        
        // quotes
        if (m_quoteValues)
            m_writer.Write('\"');
        
        // value
        m_writer.Write(value);
        
        // quotes
        if (m_quoteValues)
            m_writer.Write('\"');
        
        // delimiter
        switch(m_delimiter)
        {
            // The Semicolon option writes a comma.
            case DelimiterType.Semicolon: 
                m_writer.Write(',');
                break;
            
            case DelimiterType.Tab: 
                m_writer.Write('\t');
                break;
            
            default:
                throw new NotImplementedException(string.Format("Case for {0} not implemented", m_delimiter));
        }
    }
    
    /// <summary>
    /// Writes CR LF explicitly, whatever the platform's newline.
    /// </summary>
    public void WriteLineEnd()
    {
        // line hack
        m_writer.Write('\r');
        m_writer.Write('\n');
    }

    public void Close()
    {
        if (m_writer != null)
        {
            m_writer.Close();
            // Clearing the writer lets Close run again harmlessly and makes the checked write
            // methods throw.
            m_writer = null;
        }
    }

    #endregion

    #region --- Implements IDisposable
    public void Dispose()
    {
        Close();
    }
    #endregion

    #region --- Variables ---
    // ========================= //
    // MEMBER/CLASS VARIABLES
    // ========================= //
    
    private TextWriter m_writer;

    /// <summary>
    /// Defaults to Semicolon, the first enum value, so cells are comma-separated.
    /// </summary>
    private DelimiterType m_delimiter;
    private bool m_quoteValues = true;

    #endregion
}
