/*
 * Presents one sheet's DataTable as a forward-only row cursor for export. The constructor keeps
 * the table and also copies every row into lists of strings for GetRows; Next moves m_counter from
 * -1 onto each row in turn, and the two indexers read the current row by column name or position.
 * The DataTable property is stored separately and is not what the indexers or Next read.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Autodesk.ProcessPower.Common
{
    public class PnPExcelSheetExportSource : PnPExportSource, IDisposable
    {
        protected List<string> m_propertyNames;
        protected List<List<string>> m_rows;
        protected int m_counter;
        protected DataTable m_dataTable;
        protected string m_sheetName;
        protected string m_targetName;

        /// <summary>
        /// Counts the property names passed in, which need not match the table's columns.
        /// </summary>
        public int NumProperties => m_propertyNames.Count;
        public string SheetName => m_sheetName;

        public DataTable DataTable { get; set; }
        public bool IsFlag { get; set; }

        /// <summary>
        /// Next must run first: at -1 the row lookup, which sits outside the try, throws. A missing
        /// column, a DBNull value or a closed source gives an empty string.
        /// </summary>
        public string this[string propname]
        {
            get
            {
                var row = m_dataTable?.Rows[m_counter];
                try
                {
                    if (!row.IsNull(propname))
                        return row[propname].ToString();
                }
                catch { }

                return string.Empty;
            }
        }

        public string this[int index]
        {
            get
            {
                var row = m_dataTable?.Rows[m_counter];
                try
                {
                    if (!row.IsNull(index))
                        return row[index].ToString();
                }
                catch { }

                return string.Empty;
            }
        }

        public PnPExcelSheetExportSource(string sheetName, List<string> properties, DataTable dt)
        {
            m_sheetName = sheetName;
            m_propertyNames = properties;
            m_dataTable = dt;
            m_counter = -1;
            m_rows = new List<List<string>>();

            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    List<string> cells = new List<string>();
                    foreach (DataColumn column in dt.Columns)
                    {
                        // DBNull cells become empty strings through ToString.
                        cells.Add(dr[column].ToString());
                    }

                    m_rows.Add(cells);
                }
            }
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Drops only the table reference; GetRows still returns the copied rows, while Next throws
        /// once the table is gone.
        /// </summary>
        public void Close()
        {
            m_dataTable = null;
        }

        public List<string> GetPropertyNames()
        {
            return m_propertyNames;
        }

        public List<List<string>> GetRows()
        {
            return m_rows;
        }

        public virtual bool IsReadOnly(string colname)
        {
            return false;
        }

        /// <summary>
        /// With two rows, calls return true, true, false. An empty table also returns false, with
        /// m_counter left at 0.
        /// </summary>
        public bool Next()
        {
            if(m_counter == -1 && m_dataTable.Rows.Count > 0)
            {
                m_counter = 0;
                return true;
            }

            m_counter++;

            if (m_counter < m_dataTable.Rows.Count)
                return true;

            return false;
        }

        public void Prepare(PnPMap map)
        {
            return;
        }
    }
}
