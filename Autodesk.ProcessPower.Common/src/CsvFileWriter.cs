/*
 * Writes rows of delimited text to a file. The constructor fixes the encoding and a one-character
 * delimiter, Open creates the file, each WriteProperties or WritePropertiesAsIs call writes one
 * line, and Close flushes and releases the stream. Open must run before any write, because the
 * write methods use the stream without checking it.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;

namespace Autodesk.ProcessPower.Common
{
    public class CsvFileWriter
    {
        string m_fname;
        StreamWriter m_fstream;
        Encoding m_encoding;
        string m_delimiter;

        public CsvFileWriter(string fname, Encoding encoding, char delimiter)
        {
            m_fname = fname;
            m_encoding = encoding;
            m_delimiter = new string(delimiter, 1);
        }

        public CsvFileWriter(string fname, bool isUnicode)
        {
            m_fname = fname;
            // With isUnicode the file is UTF-8 and tab-delimited; otherwise it uses
            // Encoding.Default and commas.
            m_encoding = isUnicode ? Encoding.UTF8 : Encoding.Default;
            m_delimiter = isUnicode ? "\t" : ",";
        }

        public void Open()
        {
            if (m_fstream != null)
                return;

            // FileMode.Create replaces an existing file of the same name; a second Open while the
            // stream is live does nothing.
            m_fstream = new StreamWriter(new FileStream(m_fname, FileMode.Create, FileAccess.Write), m_encoding);
        }

        public void Close()
        {
            if (m_fstream != null)
            {
                m_fstream.Close();
                m_fstream = null;
            }
        }

        public void WriteProperties(StringCollection props)
        {
            int index = 0;
            foreach (string str in props)
            {
                if(index > 0)
                    m_fstream.Write(m_delimiter);
                m_fstream.Write(PrepareString(str));
                ++index;
            }
            m_fstream.Write(m_fstream.NewLine);
        }

        /// <summary>
        /// Same line layout as WriteProperties but without PrepareString, so each value is written
        /// exactly as given.
        /// </summary>
        public void WritePropertiesAsIs(StringCollection props)
        {
            int index = 0;
            foreach (string str in props)
            {
                if (index > 0)
                    m_fstream.Write(m_delimiter);
                m_fstream.Write(str);
                ++index;
            }
            m_fstream.Write(m_fstream.NewLine);
        }

        /// <summary>
        /// Quotes a value only when it contains a double quote or the delimiter, doubling each
        /// inner quote: with a comma delimiter, 2"x,A is written as "2""x,A", while plain text is
        /// returned unchanged.
        /// </summary>
        public string PrepareString(string s)
        {
            if (!s.Contains("\"") && !s.Contains(m_delimiter))
                return s;

            s = s.Replace("\"", "\"\"");
            return "\"" + s + "\"";
        }
    }
}
