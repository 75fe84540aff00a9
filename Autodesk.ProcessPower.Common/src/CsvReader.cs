/*
 * Reads a delimited text file whose first line names the fields. Open reads that header and maps
 * each non-empty name to its column index, ignoring case under the current culture; each Next
 * reads one more line and hands it to CsvLineParser, which returns (value, QuotaStatus) pairs that
 * the indexers, GetStatus and Count read. Open must be called before Next, and Next before any
 * field access, since the current line starts as null. A quoted field that runs past the end of a
 * line comes back split over consecutive records, marked BeginWith on its first part and EndWith
 * on the part holding the closing quote.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;

namespace Autodesk.ProcessPower.Common
{
    /// <summary>
    /// Splits one line into fields. inQuote and status survive between Parse calls, so a quoted
    /// field left open at the end of one line is continued by the next line.
    /// </summary>
    class CsvLineParser
    {
        int m_curpos;
        string m_line;
        char m_delimiter;
        bool inQuote;
        QuotaStatus status;
        internal CsvLineParser(char delimiter)
        {
            m_line = null;
            m_curpos = 0;
            m_delimiter = delimiter;
        }

        /// <summary>
        /// Walks the line field by field until NextField yields no value. With a comma, a,,b gives
        /// a, an empty string and b, while a,b, gives only a and b because nothing is read after
        /// the trailing delimiter; an empty line gives no fields, and a lone opening quote at the
        /// end of a line also ends the walk without a field for it.
        /// </summary>
        internal IEnumerable<Tuple<string, QuotaStatus>> Parse(string line)
        {
            Tuple<string, QuotaStatus> field = null;
            List<Tuple<string, QuotaStatus>> result = new List<Tuple<string, QuotaStatus>>();

            m_curpos = 0;
            m_line = line;

            while (true)
            {
                field = NextField();
                if (field?.Item1 == null)
                    break;

                result.Add(field);
            }

            return result;
        }

        private char NextChar()
        {
            ++m_curpos;
            return CurrentChar();
        }

        /// <summary>
        /// Returns char.MaxValue as an end-of-line marker once the position passes the last
        /// character, so callers can advance without index checks.
        /// </summary>
        private char CurrentChar()
        {
            if (m_curpos >= m_line.Length)
                return char.MaxValue;

            return m_line[m_curpos];
        }

        /// <summary>
        /// Reads a quoted field from just after the current position, treating a doubled quote as
        /// one literal quote and stopping at the first single one. Trace for "x""y",z: x sets
        /// BeginWith and inQuote, the doubled quote adds one quote, y is appended, the lone quote
        /// sets EndWith and clears inQuote, and x"y is returned with the position moved past the
        /// comma. If the line ends first, inQuote stays set for the next Parse.
        /// </summary>
        string HandleQuote(string initVal)
        {
            string nextfield = initVal;
            for (char ch = NextChar(); ch != char.MaxValue; ch = NextChar())
            {
                if (ch == '\"')
                {
                    ch = NextChar();
                    if (ch == '\"')
                    {
                        if (nextfield == null)
                            nextfield = "\"";
                        else
                            nextfield += "\"";
                    }
                    else
                    {
                        // EndWith marks a field whose closing quote was found on this line. An
                        // empty quoted field ("") gives an empty string.
                        if (nextfield == null)
                            nextfield = string.Empty;
                        status = QuotaStatus.EndWith;
                        inQuote = false;
                        break;
                    }
                }
                else if (ch != char.MaxValue)
                {
                    if (nextfield == null)
                    {
                        nextfield = ch.ToString();
                        status = QuotaStatus.BeginWith;
                        inQuote = true;
                    }
                    else
                        nextfield += ch;
                }
            }

            // Spaces between a closing quote and the delimiter are skipped; any other character
            // there is left to start the next field.
            while (CurrentChar() == ' ')
            {
                NextChar();
            }

            if (CurrentChar() == m_delimiter)
                NextChar();

            return nextfield;
        }

        /// <summary>
        /// Returning null at the end of the line is what stops Parse. status is reset to NA for
        /// every field, so an unquoted field and a middle line of a multi-line quoted field both
        /// report NA.
        /// </summary>
        private Tuple<string, QuotaStatus> NextField()
        {
            if (m_curpos >= m_line.Length)
                return null;

            status = QuotaStatus.NA;
            string field = null;
            if (CurrentChar() == '\"')
            {
                field = HandleQuote(null);
            }
            else if (inQuote)
            {
                // Continuation of a field quoted on an earlier line. The current character is
                // passed in because HandleQuote starts by advancing.
                field = HandleQuote(CurrentChar().ToString());
            }
            else
            {
                // An unquoted field is the raw text up to the next delimiter, with no trimming and
                // with any quote characters inside it kept as they are.
                int nextpos = m_line.IndexOf(m_delimiter, m_curpos);
                if (nextpos == -1)
                {
                    field = m_line.Substring(m_curpos);
                    m_curpos = m_line.Length;
                }
                else
                {
                    field = m_line.Substring(m_curpos, nextpos - m_curpos);
                    m_curpos = nextpos + 1;
                }
            }
            return new Tuple<string, QuotaStatus>(field, status);
        }
    }

    public class CsvReader
    {
        string m_fname;
        StreamReader m_reader;
        Encoding m_encoding;
        StringCollection m_fieldNames;
        Dictionary<string, int> m_fieldNameToIndex;
        IEnumerable<Tuple<string, QuotaStatus>> m_currentLine;
        /// <summary>
        /// Each reader has its own parser, so its delimiter and open-quote state are its own.
        /// </summary>
        CsvLineParser m_parser;

        public CsvReader(string fname, Encoding encoding, char delimiter)
        {
            m_fname = fname;
            m_reader = null;
            m_fieldNames = null;
            m_encoding = encoding;
            m_parser = new CsvLineParser(delimiter);
        }

        public CsvReader(string fname, bool isUnicode)
        {
            m_fname = fname;
            m_reader = null;
            m_fieldNames = null;
            // With isUnicode the reader expects UTF-16 (Encoding.Unicode) with tabs; otherwise
            // Encoding.Default with commas.
            m_encoding = isUnicode ? Encoding.Unicode : Encoding.Default;
            m_parser = new CsvLineParser(isUnicode ? '\t' : ',');
        }
        public void Open()
        {
            // Closing first lets Open be called again to restart from the header.
            Close();
            m_reader = new StreamReader(new FileStream(m_fname, FileMode.Open, FileAccess.Read), m_encoding);
            string line = m_reader.ReadLine();
            // On an empty file no header is read, so FieldNames and the name map keep their
            // earlier values, null on first use.
            if (line != null)
            {
                m_fieldNames = new StringCollection();
                // Header names pass through the same parser, so a quoted header name arrives here
                // without its quotes.
                m_fieldNames.AddRange(ParseLine(line).Select(o=>o.Item1).ToArray());
                m_fieldNameToIndex = new Dictionary<string, int>(StringComparer.CurrentCultureIgnoreCase);
                int idx = 0;
                foreach (var fname in m_fieldNames)
                {
                    // Empty names get no map entry but still use up their index, so later names
                    // keep their true column numbers. Two names equal except for case make Add
                    // throw ArgumentException.
                    if (!string.IsNullOrEmpty(fname))
                        m_fieldNameToIndex.Add(fname, idx);
                    ++idx;
                }
            }
        }

        public void Close()
        {
            if (m_reader != null)
            {
                m_reader.Close();
                m_reader = null;
            }
        }

        /// <summary>
        /// At end of file it returns false and leaves the previous line current.
        /// </summary>
        public bool Next()
        {
            string line = m_reader.ReadLine();
            if (line == null)
            {
                return false;
            }
            m_currentLine = ParseLine(line);
            return true;
        }

        public StringCollection FieldNames
        {
            get { return m_fieldNames; }
        }

        public bool HasField(string fname)
        {
            return m_fieldNameToIndex.ContainsKey(fname);
        }

        /// <summary>
        /// An index at or past the end of the current line gives an empty string, so a row shorter
        /// than the header reads as blank in its last columns; a negative index throws from
        /// ElementAt.
        /// </summary>
        public string this[int idx]
        {
            get
            {
                if (idx < m_currentLine.Count())
                {
                    return m_currentLine.ElementAt(idx).Item1;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// EndWith is reported both for a quoted field closed on its own line and for the closing
        /// part of one begun earlier; BeginWith marks an opening part whose closing quote is on a
        /// later line.
        /// </summary>
        public QuotaStatus GetStatus(int idx)
        {
            if (idx < m_currentLine.Count())
                return m_currentLine.ElementAt(idx).Item2;
            return QuotaStatus.NA;
        }

        /// <summary>
        /// Looks the name up case-insensitively; a name not in the header throws
        /// KeyNotFoundException.
        /// </summary>
        public string this[string name]
        {
            get
            {
                return this[m_fieldNameToIndex[name]];
            }
        }

        public int Count => m_currentLine.Count();

        private IEnumerable<Tuple<string, QuotaStatus>> ParseLine(string line)
        {
            return m_parser.Parse(line);
        }
    }
}
