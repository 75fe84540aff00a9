using System.Collections.Generic;
using System.Data;

namespace Autodesk.ProcessPower.Common
{
    /// <summary>
    /// One sheet of an export: a DataTable, or rows of text under property names.
    /// </summary>
    public interface PnPExportSource
    {
        string SheetName { get; }
        DataTable DataTable { get; }
        bool IsFlag { get; }
        List<string> GetPropertyNames();
        List<List<string>> GetRows();
        bool IsReadOnly( string colname );
        bool Next();
        string this[string propname] { get; }
        void Prepare( PnPMap map );
        void Close();
    }
}
