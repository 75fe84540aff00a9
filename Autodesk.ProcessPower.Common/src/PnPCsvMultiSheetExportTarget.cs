/*
 * Streams an export into one delimited file per sheet through CsvFileWriter. The header and the
 * current row wait in m_header and m_row and reach the file only through WritePending, which
 * NewRow and Final call, and ActiveSheet calls through Final. Calls must come in the order
 * ActiveSheet, the NewCol calls, then NewRow followed by its newValue calls, because each
 * collection is created only by the call before it.
 */
using System.Collections.Specialized;
using System.IO;

namespace Autodesk.ProcessPower.Common
{
    /// <summary>
    /// Writes each sheet to its own delimited file, "sheet name.csv" in the folder. The header is
    /// written before the first row or when the sheet ends, each row when the next one starts.
    /// </summary>
    public class PnPCsvMultiSheetExportTarget : PnPExportTarget
    {
        private string m_folder;
        private bool m_isUnicode;
        private CsvFileWriter m_writer;
        private StringCollection m_header;
        private StringCollection m_row;

        public PnPCsvMultiSheetExportTarget( string folder, bool isUnicode )
        {
            m_folder = folder;
            m_isUnicode = isUnicode;
        }

        public void Prepare( PnPMap map )
        {
            Directory.CreateDirectory( m_folder );
        }

        public string ActiveSheet
        {
            set
            {
                // Flushes and closes the previous sheet's file; on the first sheet m_writer is
                // still null, so nothing happens.
                Final();
                string path = Path.Combine( m_folder, value + ".csv" );
                PnPCommonMgdHelper.MakeFileNameValid( ref path );
                m_writer = new CsvFileWriter( path, m_isUnicode );
                m_writer.Open();
                m_header = new StringCollection();
            }
        }

        public void NewCol( string name, bool readOnly )
        {
            m_header.Add( name );
        }

        public void NewRow()
        {
            WritePending();
            m_row = new StringCollection();
        }

        public void newValue( string value )
        {
            // Needs a preceding NewRow, which is what creates m_row.
            m_row.Add( value );
        }

        public void Final()
        {
            if ( m_writer == null )
                return;
            WritePending();
            m_writer.Close();
            m_writer = null;
        }

        private void WritePending()
        {
            if ( m_header != null )
                m_writer.WriteProperties( m_header );
            if ( m_row != null )
                m_writer.WriteProperties( m_row );
            // Clearing m_header here is what makes the header go out only once per sheet.
            m_header = null;
            m_row = null;
        }
    }
}
